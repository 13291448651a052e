/*
 * Handles the payment notification that the bank posts back to this page. The page reads the
 * posted fields, finds the merchant key through the payment record named by the PayID query value,
 * and checks that an uppercase MD5 of the order number, status, amount, currency and key equals
 * the posted signature. On status 20 it marks matching order rows as paid and moves the pending
 * payment record to status 3. It then credits any recharge package, fills in a payment log and
 * hands the order to FinalStep, which branches on the order type. FinalStep may overwrite the
 * log's Remind text before Page_Load inserts the log.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvreTix.BLL;
using EvreTix.Common;
using EvreTix.Model;
using EvreTix.SQLDAL;
/*
功能：效验返回的订单信息
*/

public partial class PayReceive : System.Web.UI.Page
{
    protected Label remindHtml;
    protected Label tip;
    protected HtmlTable mess;
    protected HtmlForm form1;
    protected B_Payment bpayment = new B_Payment();
    private B_Order_PayLog paylogBll = new B_Order_PayLog();
    /// <summary>
    /// Page_Load fills this in partly and FinalStep fills in the rest, then Page_Load inserts it
    /// once after FinalStep returns.
    /// </summary>
    private M_Order_PayLog paylogMod = new M_Order_PayLog();
    protected B_Stock bstock = new B_Stock();
    protected B_UserOrderList buserorderlist = new B_UserOrderList();
    protected B_Package bpack = new B_Package();
    B_User buser = new B_User();
    B_OrderList orderBll = new B_OrderList();
    B_CartPro cartBll = new B_CartPro();
    private B_PayPlat payPlatBll = new B_PayPlat();
    protected string v_oid;                    //订单号码,无网银返回
    protected string v_pstatus;            //返回状态码（20支付成功 30支付失败）
    protected string v_pstring;              //返回信息说明（例如成功000，具体见支付失败代码）
    protected string v_pmode;                //支付方式（只有成功才返回，失败为空值）
    protected string v_amount;                //订单实际支付金额
    protected string v_moneytype;          //币种
    protected string remark1;                  //备注1
    protected string remark2;                 //备注2
    protected string v_md5str;                 //拼凑后的MD5校验值
    protected string status_msg;      //交易状态信息
    protected void Page_Load(object sender, EventArgs e)
    {
        string md5p = "";
        //接收参数
        v_oid = Request.Form["v_oid"];
        v_pstatus = Request.Form["v_pstatus"];
        v_pstring = Request.Form["v_pstring"];
        v_pmode = Request.Form["v_pmode"];
        v_md5str = Request.Form["v_md5str"];
        v_amount = Request.Form["v_amount"];
        v_moneytype = Request.Form["v_moneytype"];
        remark1 = Request.Form["remark1"];
        remark2 = Request.Form["remark2"];
        // Convert.ToInt32 turns a missing PayID into 0, and a non-numeric value throws a
        // FormatException.
        M_Payment mpay = bpayment.SelReturnModel(Convert.ToInt32(Request.QueryString["PayID"]));
        M_PayPlat mpf = new M_PayPlat();
        if (mpay != null)
        {
            mpf = payPlatBll.GetPayPlatByid(mpay.PayPlatID);
            if (mpf != null)
            {
                if (mpf.PayPlatID > 0)
                {
                    md5p = mpf.MD5Key;
                }
            }
        }
        //计算得出通知验证信息
        string md5string = v_oid + v_pstatus + v_amount + v_moneytype + md5p;
        // Uppercased because the comparison below is case-sensitive and is made against the posted
        // hex signature.
        md5string = FormsAuthentication.HashPasswordForStoringInConfigFile(md5string, "md5").ToUpper();
        if (!string.IsNullOrEmpty(md5p) && md5string == v_md5str)
        {
            mess.Visible = true;
            if (v_pstatus.Equals("20"))
            {
                // Shop orders are searched first, and the user order list only when no shop order
                // matches. If neither matches, tip keeps its default text, but the payment record
                // below is still processed.
                DataTable dt = orderBll.GetOrderbyOrderNo(v_oid);
                status_msg = "支付成功";
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int boid = DataConverter.CLng(dr["id"]);
                        string content = " Paymentstatus=1";
                        // Order types 1 to 3 also get logistics status and order status set to 1.
                        // Other types only get the paid flag.
                        if (DataConverter.CLng(dr["ordertype"]) >= 1 && DataConverter.CLng(dr["ordertype"]) < 4)
                        {
                            content += ",StateLogistics=1 ,OrderStatus=1 ";
                        }
                        orderBll.UpOrderinfo(content, boid);
                    }
                    tip.Text = v_oid + "已成功付款!";
                }
                else
                {
                    DataTable dtye = buserorderlist.GetOrderbyOrderNo(v_oid);
                    if (dtye != null && dtye.Rows.Count > 0)
                    {

                        foreach (DataRow dr in dtye.Rows)
                        {
                            int boid = DataConverter.CLng(dr["id"]);
                            string content = " Paymentstatus=1";
                            buserorderlist.UpOrderinfo(content, boid);
                        }

                        tip.Text = v_oid + "已成功付款!";
                    }
                }
                //修改支付方式
                M_Payment mp = bpayment.GetPaymentByName(v_oid);
                if (mp != null)
                {
                    if (mp.PaymentID > 0)
                    {
                        // Only status 1 is processed, and it is set to 3 at once, so a repeated
                        // notification for the same order skips the package credit, the log and
                        // FinalStep.
                        if (mp.Status == 1)
                        {
                            mp.Status = 3;
                            mp.PlatformInfo = "网银在线即时到账";
                            mp.SuccessTime = DateTime.Now;
                            bpayment.Update(mp);
                            //阻止充值套餐赠送信息重复添加
                            int PackageID = DataConverter.CLng(Request.QueryString["Package"]);
                            if (PackageID > 0)
                            {
                                M_Package m_pl = bpack.GetSelect(PackageID);
                                if (m_pl != null)
                                {
                                    if (m_pl.id > 0)
                                    {
                                        M_UserInfo mu = buser.GetUserByUserID(mp.UserID);
                                        if (mu != null)
                                        {
                                            buser.AddDummyPurse(mu.UserID,(double) m_pl.Ito);
                                            if (m_pl.Point > 0)
                                            {
                                                mu.UserPoint = mu.UserPoint + m_pl.Point;
                                                buser.UpdateUserPoint(mu.UserPoint, mu.UserID);
                                            }

                                        }
                                    }
                                }
                            }
                            // Only the first matching order row is used to build the log and to
                            // choose the follow-up in FinalStep.
                            DataTable srdt = orderBll.GetOrderbyOrderNo(mp.PaymentNum);
                            if (srdt.Rows.Count > 0)
                            {
                                paylogMod.PayMethod = 3;
                                paylogMod.AddTime = DateTime.Now;
                                paylogMod.PayPlatID = mp.PayPlatID;
                                int id = DataConverter.CLng(srdt.Rows[0]["id"]);
                                M_OrderList olistmod = orderBll.SelReturnModel(id);
                                paylogMod.PayMoney = olistmod.Ordersamount;
                                paylogMod.Remind = "商城订单" + olistmod.OrderNo + "购买生效";
                                paylogMod.UserID = olistmod.Userid;
                                paylogMod.OrderID = olistmod.id;
                                FinalStep(olistmod);
                                paylogBll.insert(paylogMod);
                            }
                        }

                    }
                }
            }
            else
            {
                tip.Visible = true;
                tip.Text = "支付失败";
            }
        }
        else
        {
            tip.Text = "交易签名无效";
        }
    }
    /// <summary>
    /// Chooses the follow-up for a paid order by Ordertype. Types 5 and 6 redirect to domain pages
    /// with the order number. Types 7 and 9 update cart records and show a link to purchased
    /// services. Type 8 shows a generated lucky code, and any other type does nothing.
    /// </summary>
    public void FinalStep(M_OrderList mod)
    {
        if (mod.Ordertype == 5)
        {
            Response.Redirect("~/Plugins/Domain/DomReg2.aspx?OrderNo=" + mod.OrderNo, false);
            return;
        }
        if (mod.Ordertype == 7)
        {
            // Stamps the current time, as a string, on the cart rows of this order.
            cartBll.UpdateByOrderListID(mod.id, DateTime.Now.ToString());
            remindHtml.Text = "<span>付款成功--></span><a style='color:red;' href='/Plugins/Domain/ViewHave.aspx' title='已购服务'>点击查看已购服务</a><br />";
            return;
        }
        if (mod.Ordertype == 6)
        {
            Response.Redirect("~/Plugins/Domain/ChargePurse.aspx?OrderNo=" + mod.OrderNo, false);
            return;
        }
        if (mod.Ordertype == 9)
        {
            B_Product bpro = new B_Product();
            if (string.IsNullOrEmpty(mod.Ordermessage))
            {
                function.WriteErrMsg("出错,无需续费订单信息,请联系管理员!!!");
            }
            M_CartPro cart = cartBll.SelModByOrderID(mod.id);
            M_Product model = bpro.GetproductByid(cart.ProID);
            M_CartPro selcart = cartBll.SelReturnModel(Convert.ToInt32(mod.Ordermessage));
            // An expired term restarts from now instead of the past end date. For example, an end
            // date last month becomes now, and GetEndTime then works out the new end date from the
            // product and the quantity Pronum.
            if (selcart.EndTime < DateTime.Now)
                selcart.EndTime = DateTime.Now;
            selcart.EndTime = bpro.GetEndTime(model, cart.Pronum, selcart.EndTime);
            cartBll.UpdateByID(selcart);
            paylogMod.Remind = "为" + mod.Ordermessage + "订单续费(购物车)";
            remindHtml.Text = "<span>付款成功--></span><a style='color:red;' href='/Plugins/Domain/ViewHave.aspx' title='已购服务'>点击查看已购服务</a><br />";
            return;
        }

        if (mod.Ordertype == 8)
        {
            // CreateLuckCode builds the code from the order, and the code is shown in red on the
            // page.
            string cod = orderBll.CreateLuckCode(mod);
            remindHtml.Text = "<span style='color:red;'>付款成功,你的云购幸运码是<br/>" + cod + "</span>";
        }
    }
}
