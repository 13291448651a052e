/*
 * Business classes each wrap one table and pass SQL with positional arguments to SqlHelper, which
 * maps the rows onto the Model classes. Lookups return null when no row matches. Updates report
 * true only when at least one row changed. CreateLuckCode and UpdateByOrderListID both walk an
 * order's CartPro rows: the first issues sequential codes per product, and the second recomputes
 * each line's EndTime from the product's Period through B_Product.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EvreTix.Common;
using EvreTix.Model;
using EvreTix.SQLDAL;

namespace EvreTix.BLL
{
    public class B_PayPlat
    {
        public M_PayPlat GetPayPlatByid(int id)
        {
            return SqlHelper.Model<M_PayPlat>("SELECT * FROM PayPlat WHERE PayPlatID=@p0", id);
        }
    }
    public class B_Payment
    {
        public M_Payment SelReturnModel(int id)
        {
            return SqlHelper.Model<M_Payment>("SELECT * FROM Payment WHERE PaymentID=@p0", id);
        }
        public M_Payment GetPaymentByName(string paymentNum)
        {
            return SqlHelper.Model<M_Payment>("SELECT * FROM Payment WHERE PaymentNum=@p0", paymentNum);
        }
        public bool Update(M_Payment mp)
        {
            // Every column is written back, so load the row with SelReturnModel or
            // GetPaymentByName, change its fields and then pass it in; PaymentID picks the row.
            return SqlHelper.Execute("UPDATE Payment SET PaymentNum=@p0,UserID=@p1,PayPlatID=@p2,Status=@p3,PlatformInfo=@p4,SuccessTime=@p5 WHERE PaymentID=@p6",
                mp.PaymentNum, mp.UserID, mp.PayPlatID, mp.Status, mp.PlatformInfo, mp.SuccessTime, mp.PaymentID) > 0;
        }
    }
    public class B_OrderList
    {
        /// <summary>
        /// Table name spliced into the SQL of GetOrderbyOrderNo and UpOrderinfo, and
        /// B_UserOrderList replaces it; SelReturnModel ignores it and always reads OrderList.
        /// </summary>
        protected string Table = "OrderList";
        public DataTable GetOrderbyOrderNo(string orderNo)
        {
            return SqlHelper.Query("SELECT * FROM " + Table + " WHERE OrderNo=@p0", orderNo);
        }
        // content 为调用方给出的 SET 列表
        public bool UpOrderinfo(string content, int id)
        {
            // content goes in as written between SET and WHERE, so content "A=1,B=2" gives UPDATE
            // OrderList SET A=1,B=2 WHERE id=@p0.
            return SqlHelper.Execute("UPDATE " + Table + " SET " + content + " WHERE id=@p0", id) > 0;
        }
        public M_OrderList SelReturnModel(int id)
        {
            return SqlHelper.Model<M_OrderList>("SELECT * FROM OrderList WHERE id=@p0", id);
        }
        // 云购：订单每件商品按数量生成幸运码，接在该商品已发出的最大码之后
        public string CreateLuckCode(M_OrderList mod)
        {
            List<string> codes = new List<string>();
            foreach (DataRow dr in SqlHelper.Query("SELECT ProID,Pronum FROM CartPro WHERE Orderlistid=@p0", mod.id).Rows)
            {
                // Highest code already issued for this product; when none exists, IFNULL yields
                // 10000000, so the first code handed out is 10000001.
                long code = Convert.ToInt64(SqlHelper.Query("SELECT IFNULL(MAX(Code),10000000) FROM Order_LuckCode WHERE ProID=@p0", dr["ProID"]).Rows[0][0]);
                // With Pronum 3 and a previous maximum of 10000005, this inserts 10000006,
                // 10000007 and 10000008; a null or non-numeric Pronum converts to 0 and inserts
                // nothing.
                for (int i = 0; i < DataConverter.CLng(dr["Pronum"]); i++)
                {
                    code++;
                    SqlHelper.Execute("INSERT INTO Order_LuckCode(ProID,OrderID,UserID,Code) VALUES(@p0,@p1,@p2,@p3)", dr["ProID"], mod.id, mod.Userid, code);
                    codes.Add(code.ToString());
                }
            }
            // Codes from all products joined with commas; an order with no cart rows gives an
            // empty string.
            return string.Join(",", codes);
        }
    }
    public class B_UserOrderList : B_OrderList
    {
        /// <summary>
        /// The inherited queries now run against UserOrderList, except SelReturnModel, which stays
        /// on OrderList.
        /// </summary>
        public B_UserOrderList()
        {
            Table = "UserOrderList";
        }
    }
    public class B_User
    {
        public M_UserInfo GetUserByUserID(int userID)
        {
            return SqlHelper.Model<M_UserInfo>("SELECT * FROM UserInfo WHERE UserID=@p0", userID);
        }
        public bool AddDummyPurse(int userID, double money)
        {
            // The database adds the amount to the stored value, so a negative money subtracts;
            // returns false when no user matches.
            return SqlHelper.Execute("UPDATE UserInfo SET DummyPurse=DummyPurse+@p0 WHERE UserID=@p1", money, userID) > 0;
        }
        public bool UpdateUserPoint(int point, int userID)
        {
            // Sets the stored value outright rather than adding to it.
            return SqlHelper.Execute("UPDATE UserInfo SET UserPoint=@p0 WHERE UserID=@p1", point, userID) > 0;
        }
    }
    public class B_Package
    {
        public M_Package GetSelect(int id)
        {
            return SqlHelper.Model<M_Package>("SELECT * FROM Package WHERE id=@p0", id);
        }
    }
    public class B_Order_PayLog
    {
        public bool insert(M_Order_PayLog log)
        {
            return SqlHelper.Execute("INSERT INTO Order_PayLog(UserID,OrderID,PayMethod,PayMoney,PayPlatID,Remind,AddTime) VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6)",
                log.UserID, log.OrderID, log.PayMethod, log.PayMoney, log.PayPlatID, log.Remind, log.AddTime) > 0;
        }
    }
    public class B_Product
    {
        public M_Product GetproductByid(int id)
        {
            return SqlHelper.Model<M_Product>("SELECT * FROM Product WHERE ID=@p0", id);
        }
        // 到期时间 = 起始时间 + 周期(月) × 数量
        public DateTime GetEndTime(M_Product product, int num, DateTime start)
        {
            // Period 12 and num 2 give start plus 24 months; AddMonths clamps the day, so Jan 31
            // plus one month lands on the last day of February.
            return start.AddMonths(product.Period * num);
        }
    }
    public class B_CartPro
    {
        public M_CartPro SelReturnModel(int id)
        {
            return SqlHelper.Model<M_CartPro>("SELECT * FROM CartPro WHERE ID=@p0", id);
        }
        public M_CartPro SelModByOrderID(int orderID)
        {
            // Only the first matching row is mapped, even when the order has several cart lines.
            return SqlHelper.Model<M_CartPro>("SELECT * FROM CartPro WHERE Orderlistid=@p0", orderID);
        }
        public bool UpdateByID(M_CartPro cart)
        {
            return SqlHelper.Execute("UPDATE CartPro SET ProID=@p0,Pronum=@p1,EndTime=@p2 WHERE ID=@p3", cart.ProID, cart.Pronum, cart.EndTime, cart.ID) > 0;
        }
        // 开通订单所购服务：到期时间从 time 起算
        public void UpdateByOrderListID(int orderID, string time)
        {
            B_Product bpro = new B_Product();
            // Each row is re-read by ID so that UpdateByID writes back the full model with only
            // EndTime changed.
            foreach (DataRow dr in SqlHelper.Query("SELECT ID FROM CartPro WHERE Orderlistid=@p0", orderID).Rows)
            {
                M_CartPro cart = SelReturnModel(DataConverter.CLng(dr["ID"]));
                // DateTime.Parse throws FormatException when time is not a date, and
                // GetproductByid returns null for a missing product, which makes GetEndTime throw
                // on product.Period.
                cart.EndTime = bpro.GetEndTime(bpro.GetproductByid(cart.ProID), cart.Pronum, DateTime.Parse(time));
                UpdateByID(cart);
            }
        }
    }
    public class B_Stock
    {
    }
}
