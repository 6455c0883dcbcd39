// Stand-in for the stats server, which can't be had here: it takes the events that the plug-in
// posts to /api.php and prints one line for each, with its fields in the order received.
var builder = WebApplication.CreateBuilder(args);
// Quiets the framework's request logging, so that the event lines stand alone.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

app.MapPost("/api.php", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    Console.WriteLine(string.Join(" ", form.Select(field => field.Key + "=" + field.Value)));
    return Results.Ok();
});

app.Run();
