// Stand-in for the back end of Contador Digital, which cannot be had here: one ASP.NET Core server on
// 127.0.0.1 with the connection-security WebSocket, the Global.svc and AIS.svc WCF services (binary
// SOAP over HTTP) and the REST API, speaking what the client sends and expects. Accounts, codes,
// companies and sessions live in memory; e-mailed codes are printed on the console. GetLicenses is
// the licence server: it always refuses.
using Servidor;

int puerto = int.Parse(Environment.GetEnvironmentVariable("CD_PORT") ?? "5180");
var servidor = ServidorLocal.Crear(puerto, Console.Out);
Console.WriteLine($"Servidor local en http://127.0.0.1:{puerto}/");
await servidor.App.RunAsync();
