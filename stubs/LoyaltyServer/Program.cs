// Backend stand-in (stubs/LoyaltyServer): starts the stand-in on the address given by --urls, e.g.
// dotnet run --project stubs/LoyaltyServer -- --urls http://127.0.0.1:5080
var server = await LoyaltyServer.Server.StartAsync(args);
Console.WriteLine($"LoyaltyServer listening on {server.Url} (Ctrl+C stops it)");
await server.WaitForShutdownAsync();
