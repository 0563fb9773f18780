namespace Zenlavo.Core {
    using Zenlavo.Crypto;
    using Zenlavo.Database;
    using Zenlavo.Utility;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json;

    [JsonObject]
    public class Report {
        private int _seqnum;
        private string _name;
        private int _customer;
        private string _sql;
        private bool _active;

        [JsonConstructor]
        private  Report() {
            _seqnum = 0;
            _name = "";
            _customer = 0;
            _sql = "";
            _active = false;
        }

        private Report(int seqnum,int customer,string sql):this() {
            _seqnum = seqnum;
            _customer = customer;
            _sql = Rc4.Encrypt(sql, KEY);
        }

        private Report(int seqnum,string name,string sql,bool active):this(seqnum,0,sql) {
            _name = name;
            _active = active;
        }

        [JsonProperty]
        public int SeqNum { get => _seqnum; private set=>_seqnum=value; }
        [JsonIgnore]
        public string Name { get => _name; private set=>_name=value; }
        [JsonProperty]
        public int Customer { get => _customer; private set=>_customer=value;}
        [JsonProperty]
        public string Sql { get => _sql; private set=>_sql=value; }
        [JsonIgnore]
        public string SqlDecrypted { get => Rc4.Decrypt(_sql, KEY); }

        public ReportData Run() {
            ReportData result = null;
            try {
                using (System.Data.SqlClient.SqlCommand cmd = DbLogon.SqlCommand) {
                    cmd.CommandText = Rc4.Decrypt(_sql, KEY);
                    using (SqlDataReader rs = cmd.ExecuteReader()) {
                        CsvExport csvExport = new CsvExport(",", false);
                        int fieldCount = rs.FieldCount;
                        while (rs.Read()) {
                            csvExport.AddRow();
                            for (int i = 0; i < fieldCount; i++) {
                                csvExport[rs.GetName(i)] = rs.GetValue(i);
                            }
                        }
                        result = new ReportData(_seqnum, _customer, false, csvExport.Export(true));
                    }
                }
            } catch (Exception) {
                result = new ReportData(_seqnum,_customer,true,"");
            }
            return result;
        }

        public override string ToString() {
            return _name;
        }

        public override bool Equals(object obj) {
            return (obj!=null && obj is Report && ((Report)obj).SeqNum==_seqnum);
        }

        public override int GetHashCode() {
            return _seqnum.GetHashCode();
        }

        public static List<Report> List() {
            List<Report> reports = new List<Report>();
            try {
                using (SqlCommand cmd = DbLogon.SqlCommand) {
                    cmd.CommandText = "SELECT [SeqNum],[Name],[Sql],[Active] FROM [dbo].[Internal_Reports] WITH(NOLOCK) ORDER BY [Name] ASC";
                    using (SqlDataReader rs = cmd.ExecuteReader()) {
                        while (rs.Read()) {
                            reports.Add(new Report(rs.GetInt32(0), rs.GetString(1), rs.GetString(2), rs.GetBoolean(3)));
                        }
                    }
                }
            } catch (Exception) {
                reports = new List<Report>();
            }
            return reports;
        }

        public static List<Report> Get(int customer) {
            List<Report> reports = new List<Report>();
            try {
                using (SqlCommand cmd = DbLogon.SqlCommand) {
                    Dictionary<int, string> queries = new Dictionary<int, string>();
                    cmd.CommandText = "SELECT [SeqNum],[Sql] FROM [dbo].[Internal_Reports] R WITH(NOLOCK) WHERE [Active]=1";
                    using (SqlDataReader rs = cmd.ExecuteReader()) {
                        while (rs.Read()) {
                            queries.Add(rs.GetInt32(0), rs.GetString(1));
                        }
                    }
                    cmd.CommandText = "SELECT COUNT(*) AS [Count] FROM [dbo].[Internal_ReportResults] WHERE [Customer]=@Customer AND[Report]=@Report";
                    cmd.Parameters.AddWithValue("@Customer", customer);
                    cmd.Parameters.Add(new SqlParameter("@Report", System.Data.SqlDbType.Int));
                    foreach (KeyValuePair<int, string> query in queries) {
                        cmd.Parameters["@Report"].Value = query.Key;
                        if (SqlHelper.ExecuteScalar<int>(cmd, 0) <= 0) {
                            reports.Add(new Report(query.Key, customer, query.Value));
                        }
                    }

                }
            } catch (Exception) {
                reports = new List<Report>();
            }
            return reports;
        }

		internal static string KEY = "REPLACE_WITH_REPORT_KEY";
    }
}
