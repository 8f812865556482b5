// Stand-in (stubs/ServeurClubs) for the central clubs web service, the licence server and the update feed.
// Start: dotnet run --project stubs/ServeurClubs -- --urls http://127.0.0.1:5080
// The endpoints are described in ServeurClubsApp.cs.
DrareTo.Stubs.ServeurClubs.ServeurClubsApp.Construire(args).Run();
