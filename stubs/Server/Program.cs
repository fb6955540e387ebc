// The back-end stand-in's start: serves every service the app calls, on DALTARA_SERVER_URL
// (default http://127.0.0.1:5080); e-mailed sign-in codes are printed on standard output.
using System;
using DaltaRa.Server;
using Microsoft.AspNetCore.Builder;

var url = Environment.GetEnvironmentVariable("DALTARA_SERVER_URL");
StubServer.Build(string.IsNullOrWhiteSpace(url) ? "http://127.0.0.1:5080" : url, Console.Out).Run();
