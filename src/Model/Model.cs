/*
 * Plain property bags filled by SqlHelper.Model, which matches result columns to properties by
 * name and ignores case. A property with no matching column, or whose column is NULL, keeps its
 * default, such as 0 or DateTime.MinValue.
 */
using System;

namespace EvreTix.Model
{
    public class M_PayPlat
    {
        public int PayPlatID { get; set; }
        public string MD5Key { get; set; }
    }
    public class M_Payment
    {
        public int PaymentID { get; set; }
        public string PaymentNum { get; set; }
        public int UserID { get; set; }
        public int PayPlatID { get; set; }
        public int Status { get; set; }
        public string PlatformInfo { get; set; }
        /// <summary>
        /// B_Payment.Update writes this back in full, so an unset value is stored as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime SuccessTime { get; set; }
    }
    public class M_OrderList
    {
        public int id { get; set; }
        public string OrderNo { get; set; }
        public int Ordertype { get; set; }
        public int Userid { get; set; }
        public double Ordersamount { get; set; }
        public string Ordermessage { get; set; }
    }
    public class M_Order_PayLog
    {
        public int UserID { get; set; }
        public int OrderID { get; set; }
        public int PayMethod { get; set; }
        public double PayMoney { get; set; }
        public int PayPlatID { get; set; }
        public string Remind { get; set; }
        public DateTime AddTime { get; set; }
    }
    public class M_Package
    {
        public int id { get; set; }
        public decimal Ito { get; set; }
        public int Point { get; set; }
    }
    public class M_UserInfo
    {
        public int UserID { get; set; }
        public int UserPoint { get; set; }
    }
    public class M_CartPro
    {
        public int ID { get; set; }
        public int ProID { get; set; }
        /// <summary>
        /// Quantity bought; CreateLuckCode also uses it as the number of codes to issue for the
        /// line.
        /// </summary>
        public int Pronum { get; set; }
        /// <summary>
        /// Set by B_CartPro.UpdateByOrderListID to the start time plus Period months times Pronum.
        /// </summary>
        public DateTime EndTime { get; set; }
    }
    public class M_Product
    {
        public int ID { get; set; }
        // 每单位购买的月数
        public int Period { get; set; }
    }
}
