#!/bin/bash
# End-to-end: serves a copy of src/ with a fresh database through nginx and fastcgi-mono-server4,
# posts signed notices as the gateway does and checks the page and the tables.
cd "$(dirname "$0")/.."
tmp=$(mktemp -d)
cp -r src "$tmp"
db=$tmp/src/App_Data/EvreTix.db
rm -f "$db"
sqlite3 "$db" < src/App_Data/schema.sql
sqlite3 "$db" "INSERT INTO PayPlat VALUES(1,'key'); INSERT INTO UserInfo VALUES(1,0,0); INSERT INTO Package VALUES(1,20,5);
INSERT INTO Product VALUES(1,1),(2,3),(5,1); INSERT INTO UserOrderList VALUES(7,'U4',1,0);
INSERT INTO OrderList(id,OrderNo,Ordertype,Userid,Ordersamount,Ordermessage) VALUES(3,'O3',1,1,9,''),(4,'O3',4,1,9,''),(7,'X',1,1,9,''),
(5,'O5',1,1,50,''),(8,'O8',5,1,9,''),(9,'O9',6,1,9,''),(10,'O10',7,1,9,''),(11,'O11',9,1,9,'21'),(12,'O12',8,1,9,''),(13,'O13',9,1,9,'');
INSERT INTO Payment SELECT id,OrderNo,1,1,1,NULL,NULL FROM OrderList WHERE id>4 AND id<>7;
INSERT INTO CartPro VALUES(20,1,2,NULL,10),(21,1,1,'2020-01-01 00:00:00',0),(22,2,1,NULL,11),(23,5,2,NULL,12); INSERT INTO Order_LuckCode VALUES(5,0,1,10000007);"
bash host/serve.sh "$tmp/src" 8181 9191 > "$tmp/log" 2>&1 &
trap 'kill $!; wait; rm -rf "$tmp"' EXIT
url=http://127.0.0.1:8181/PayReceive.aspx
for i in $(seq 60); do curl -sf -o /dev/null $url && break; sleep 1; done
p=0; f=0
check() { if eval "$2"; then p=$((p+1)); else f=$((f+1)); echo "FAIL: $1"; fi; }
q() { sqlite3 "$db" "$1"; }
has() { grep -q "$1" "$tmp/page"; }
post() { # PayID, v_oid, v_pstatus, extra query, signature (default: the right one)
    sig=$(printf %s "$2${3}1CNY${K-key}" | md5sum | cut -c1-32 | tr a-f A-F)
    curl -s -D "$tmp/head" -o "$tmp/page" "$url?PayID=$1$4" -d "v_oid=$2&v_pstatus=$3&v_amount=1&v_moneytype=CNY&v_md5str=${5:-$sig}"
}
months() { [ "$(q "SELECT strftime('%Y-%m',EndTime)=strftime('%Y-%m','now','localtime','start of month','+$2 months') FROM CartPro WHERE ID=$1")" = 1 ]; }
post 5 O3 20 "" BAD
check "1 forged notice" 'has 交易签名无效 && K= post 99 O3 20 && has 交易签名无效 && [ "$(q "SELECT SUM(Paymentstatus) FROM OrderList")" = 0 ]'
post 5 O3 30
check "2 failed payment" 'has 支付失败 && [ "$(q "SELECT SUM(Paymentstatus) FROM OrderList")" = 0 ]'
post 5 O3 20
check "3 shop orders" 'has 支付成功 && has O3已成功付款! && [ "$(q "SELECT group_concat(Paymentstatus||StateLogistics||OrderStatus) FROM OrderList WHERE OrderNo=\"O3\"")" = 111,100 ]'
post 5 U4 20
check "4 user orders" 'has U4已成功付款! && [ "$(q "SELECT Paymentstatus FROM UserOrderList UNION ALL SELECT Paymentstatus FROM OrderList WHERE id=7")" = "1
0" ]'
post 5 O5 20 "&Package=1"
check "5 payment completed" '[ "$(q "SELECT Status,PlatformInfo,SuccessTime>\"2000\" FROM Payment WHERE PaymentID=5")" = "3|网银在线即时到账|1" ]'
check "6 package granted" '[ "$(q "SELECT DummyPurse,UserPoint FROM UserInfo")" = "20.0|5" ]'
check "7 payment logged" '[ "$(q "SELECT PayMethod,PayPlatID,PayMoney,UserID,OrderID,Remind,AddTime>\"2000\" FROM Order_PayLog")" = "3|1|50.0|1|5|商城订单O5购买生效|1" ]'
post 5 O5 20 "&Package=1"
check "5 repeated notice" '[ "$(q "SELECT DummyPurse,UserPoint,(SELECT COUNT(*) FROM Order_PayLog) FROM UserInfo")" = "20.0|5|1" ]'
post 8 O8 20
check "8 domain order" 'grep -q "^Location: .*/Plugins/Domain/DomReg2.aspx?OrderNo=O8" "$tmp/head"'
post 9 O9 20
check "9 purse charge" 'grep -q "^Location: .*/Plugins/Domain/ChargePurse.aspx?OrderNo=O9" "$tmp/head" && [ "$(q "SELECT COUNT(*) FROM Order_PayLog WHERE OrderID IN(8,9)")" = 2 ]'
post 10 O10 20
check "10 services started" 'has ViewHave.aspx && months 20 2'
post 11 O11 20
check "11 service renewed" 'has ViewHave.aspx && months 21 3 && [ "$(q "SELECT Remind FROM Order_PayLog WHERE OrderID=11")" = "为21订单续费(购物车)" ]'
post 13 O13 20
check "11 empty Ordermessage" 'has 出错,无需续费订单信息 && ! has "<form" && [ "$(q "SELECT COUNT(*) FROM Order_PayLog WHERE OrderID=13")" = 0 ]'
post 12 O12 20
check "12 lucky codes" 'has 10000008,10000009 && [ "$(q "SELECT group_concat(ProID||OrderID||UserID||Code) FROM Order_LuckCode WHERE OrderID=12")" = 512110000008,512110000009 ]'
echo "$p passed, $f failed"
[ $f = 0 ]
