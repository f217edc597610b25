/*
 * Plain string holders for a store receipt and a payload's json and signature.
 */
namespace datas
{
    public class UnityIapReceipt
    {

        public string Store;
        public string TransactionID;
        public string Payload;

    }

    public class UnityIapGooglePlayPayload
    {
        public string json;
        public string signature;

    }

}
