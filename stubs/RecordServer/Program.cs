// A stand-in of the world-records web service: keeps each level's best time in memory, on the address given.
using System.Globalization;
using System.Net;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var best = new SortedDictionary<int, float>();
var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
while (true) {
  var context = listener.GetContext();
  var query = context.Request.QueryString;
  var answer = "";
  if (query["mode"] == "retrieve") {
    answer = string.Join("\n", best.Select(e => e.Key + ":" + e.Value));
  } else if (query["mode"] == "submit" && int.TryParse(query["level"], out var level) && float.TryParse(query["score"], out var score)) {
    if (!best.TryGetValue(level, out var kept) || score < kept) best[level] = score;
  }
  using (var output = context.Response.OutputStream) output.Write(System.Text.Encoding.UTF8.GetBytes(answer));
}
