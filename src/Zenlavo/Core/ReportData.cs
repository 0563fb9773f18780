namespace Zenlavo.Core {
    using Zenlavo.Crypto;
    using Zenlavo.Utility;
    using Newtonsoft.Json;
    using Zenlavo.Database;

    [JsonObject]
    public class ReportData {
        private int _report;
        private int _customer;
        private bool _isError;
        private string _data;

        [JsonConstructor]
        private ReportData() {
            _report = 0;
            _customer = 0;
            _isError = true;
            _data = "";
        }

        public ReportData(int report,int customer,bool isError,string data):this() {
            _report = report;
            _customer = customer;
            _isError = isError;
            _data = Rc4.Encrypt(data, Zenlavo.Core.Report.KEY);
        }

        [JsonProperty]
        public int Report { get => _report; private set => _report = value; }
        [JsonProperty]
        public int Customer { get => _customer; private set => _customer = value; }
        [JsonProperty]
        public bool IsError { get => _isError; private set => _isError = value; }
        [JsonProperty]
        public string Data { get => _data; private set => _data = value; }

        public override string ToString() {
            return _report.ToString();
        }

        public override bool Equals(object obj) {
            if(obj != null && obj is ReportData) {
                ReportData rpt = (ReportData)obj;
                return rpt.Report==_report && rpt.Customer==_customer;
            }
            return false;
        }

        public override int GetHashCode() {
            return (_report.ToString() + _customer.ToString()).GetHashCode();
        }

        public bool Save() {
            bool result = false;
            if(_report>0 && _customer>0 && !_isError) {
                using (System.Data.SqlClient.SqlCommand cmd = DbLogon.SqlCommand) {
                    cmd.CommandText = "INSERT INTO [dbo].[Internal_ReportResults] ([Report],[Customer],[Data]) VALUES (@Report,@Customer,@Data)";
                    SqlHelper.AddWithValue(cmd, "@Report", _report);
                    SqlHelper.AddWithValue(cmd, "@Customer", _customer);
                    SqlHelper.AddWithValue(cmd, "@Data", Rc4.Decrypt(_data, Zenlavo.Core.Report.KEY));
                    result = SqlHelper.ExecuteInsert(cmd);
                }
            }
            return result;
        }
    }
}
