using System;
using InternalHooks.Data;
using Newtonsoft.Json;
using Zenlavo.Core;
using Zenlavo.Database;

// Arguments are the connection string, the number passed to Report.Get, then the two dates for
// PhoneHomeStoreInfo.Get.
DbLogon.ConnectionString = args[0];
foreach (Report report in Report.List()) {
    Console.WriteLine("Report " + report.SeqNum + ": " + report.Name);
}
foreach (Report report in Report.Get(int.Parse(args[1]))) {
    ReportData data = report.Run();
    Console.WriteLine(JsonConvert.SerializeObject(data) + " saved: " + data.Save());
}
foreach (PhoneHomeStoreInfo store in PhoneHomeStoreInfo.Get(args[2], args[3])) {
    Console.WriteLine(JsonConvert.SerializeObject(store));
}
