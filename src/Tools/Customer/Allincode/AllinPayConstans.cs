/*
 * Defines string names for payment transaction fields as public static members of one class; each
 * value is spelled exactly like its field name, so Amount holds "Amount" and preDef_0 holds
 * "preDef_0".
 */
namespace ALLINPAY
{
    /// <summary>
    /// None of these fields is const or readonly, so any code can reassign one at runtime, and
    /// every later reader then sees the new value.
    /// </summary>
    public class AllinPayConstans
    {
        public static string PosNumber = "PosNumber";
        public static string StoreNumber = "StoreNumber";
        public static string Operator = "Operator";
        public static string CardNumber = "CardNumber";
        public static string CardType = "CardType";
        public static string TransType = "TransType";
        public static string Amount = "Amount";
        public static string OldTraceNumber = "OldTraceNumber";
        public static string AuthNumber = "AuthNumber";
        /// <summary>
        /// Differs from HostSerialNumber below only in the case of one letter; default ordinal
        /// string equality treats the two as different strings.
        /// </summary>
        public static string HostserialNumber = "HostserialNumber";
        public static string TransDate = "TransDate";
        public static string ExpireDate = "ExpireDate";
        public static string Memo = "Memo";
        public static string TransCheck = "TransCheck";
        public static string BusinessId = "BusinessId";
        public static string ProductNumber = "ProductNumber";
        public static string Tips = "Tips";
        public static string Total = "Total";
        public static string BalanceAmount = "BalanceAmount";
        public static string PosTraceNumber = "PosTraceNumber";
        public static string BatchNumber = "BatchNumber";
        public static string MerchantNumber = "MerchantNumber";
        public static string MerchantName = "MerchantName";
        public static string TerminalNumber = "TerminalNumber";
        /// <summary>
        /// Second spelling of the host serial name; under a default, case-sensitive comparer, a key
        /// of one spelling does not match the other.
        /// </summary>
        public static string HostSerialNumber = "HostSerialNumber";
        public static string RejCode = "RejCode";
        public static string IssNumber = "IssNumber";
        public static string IssName = "IssName";
        public static string TransTime = "TransTime";
        public static string RejCodeExplain = "RejCodeExplain";
        public static string CardBack = "CardBack";
        public static string IsOffline = "IsOffline";
        public static string CUPS = "CUPS";
        public static string transid = "transid";
        public static string PrintContent = "PrintContent";
        public static string ProductName = "ProductName";
        public static string preDef_0 = "preDef_0";
        public static string preDef_1 = "preDef_1";
    }
}
