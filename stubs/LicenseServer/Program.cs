// Starts the licence server stand-in: `dotnet run --project stubs/LicenseServer -- [port]`, then set
// PRISM's "licenseServerUrl" setting to the address it prints.
using LicenseServer;

using var server = new LicenseServerStub(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine($"License server stand-in (refuses every key) on {server.BaseUrl}");
Console.WriteLine("Press Enter to stop.");
Console.ReadLine();
