#:project ../src/Bo.csproj
// The host program's part: load the online configuration, print it, and send start-up statistics
// and a bug report. Start the stand-in server first: python3 stubs/server.py
using System;
using Bo;
using Helper;

var backoffice = new Backoffice(Registration.RegisteredKey, true);
foreach (var property in typeof(Global).GetProperties())
{
	Console.WriteLine("{0}: {1}", property.Name, property.GetValue(null));
}
Console.WriteLine("InstallLink: {0}", backoffice.InstallLink);
Console.WriteLine("UninstallLink: {0}", backoffice.UninstallLink);

var registered = Registration.RegisteredKey != null;
new AdditionalStats(AdditionalStats.WhatStats.StartupStats, registered, "start", "").Send(false);
new AdditionalStats(AdditionalStats.WhatStats.BugReport, registered, "example report", "the log").Send(false);
Console.WriteLine("Sent start-up statistics and a bug report.");
