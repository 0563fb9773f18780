namespace InternalHooks.Data {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json;
    using Zenlavo.Database;

    [JsonObject]
    public class PhoneHomeStoreInfo {
        private string _store;
        private string _address1;
        private string _address2;
        private string _city;
        private string _state;
        private string _telephone;
        private int _invoiceCount;

        [JsonConstructor]
        private PhoneHomeStoreInfo() {
            _store = "";
            _address1 = "";
            _address2 = "";
            _city = "";
            _state = "";
            _telephone = "";
            _invoiceCount = 0;
        }

        private PhoneHomeStoreInfo(SqlDataReader rs) : this() {
            _store = rs.GetString(0);
            _address1 = rs.GetString(1);
            _address2 = rs.GetString(2);
            _city = rs.GetString(3);
            _state = rs.GetString(4);
            _telephone = rs.GetString(5);
            _invoiceCount = rs.GetInt32(6);
        }

        [JsonProperty]
        public string Store { get => _store; private set => _store = value; }
        [JsonProperty]
        public string Address1 { get => _address1; private set => _address1 = value; }
        [JsonProperty]
        public string Address2 { get => _address2; private set => _address2 = value; }
        [JsonProperty]
        public string City { get => _city; private set => _city = value; }
        [JsonProperty]
        public string State { get => _state; private set => _state = value; }
        [JsonProperty]
        public string Telephone { get => _telephone; private set => _telephone = value; }
        [JsonProperty]
        public int InvoiceCount { get => _invoiceCount; private set => _invoiceCount = value; }

        public override string ToString() {
            return _store;
        }

        public static List<PhoneHomeStoreInfo> Get(string zenlavoStartDate,string zenlavoEndDate) {
            List<PhoneHomeStoreInfo> result = new List<PhoneHomeStoreInfo>();
            try {
                using (SqlCommand cmd = DbLogon.SqlCommand) {
                    cmd.CommandText = "SELECT [dbo].GetStore(A.Store,0) AS [Store],A.[Address1],A.[Address2],A.[City],A.[State],A.[Telephone],(SELECT Count(*) FROM[dbo].[Header] WITH(NOLOCK) WHERE [Store]=A.[Store] AND [Inv_Date] BETWEEN @Start AND @End) AS [InvoiceCount] FROM[dbo].[Store] A WITH(NOLOCK)";
                    cmd.Parameters.AddWithValue("@Start", zenlavoStartDate);
                    cmd.Parameters.AddWithValue("@End", zenlavoEndDate);
                    using (SqlDataReader rs = cmd.ExecuteReader()) {
                        while (rs.Read()) {
                            result.Add(new PhoneHomeStoreInfo(rs));
                        }
                    }
                }
            } catch (Exception) {
                result = new List<PhoneHomeStoreInfo>();
            }
            return result;
        }
    }
}
