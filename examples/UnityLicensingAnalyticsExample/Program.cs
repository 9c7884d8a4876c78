// Sends two spans through the analytics pipeline to a collector on 127.0.0.1.
// Usage: dotnet run --project examples/UnityLicensingAnalyticsExample [-- COLLECTOR_URL]
// Without a URL the collector stand-in is started in this process and prints what it gets.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Unity.Licensing.Analytics;

using var collector = args.Length == 0 ? new AnalyticsCollector.Collector(0, Console.Out) : null;
var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
{
    [AnalyticConfiguration.BigQueryExportUrlConfigKey] = args.Length > 0 ? args[0] : collector.Url,
    [AnalyticConfiguration.IsAnalyticsOptedOutConfigKey] = "false",
}).Build();

using var provider = new ServiceCollection()
    .AddSingleton<IConfiguration>(config)
    .AddAnalytics((builder, _) => builder
        .WithSourceName("Example.Analytics")
        .WithCommonHeader(new AnalyticHeader(new Dictionary<string, object> { ["AppName"] = "example", ["AppVersion"] = "1.0" }))
        .WithEventSchema("app.start", new AnalyticSchema().With("Platform").With("Mode").With(AnalyticSpanBase.DurationKey))
        .WithBigQueryProcessor()
        .WithBigQueryScheduledDelay(1000))
    .BuildServiceProvider();

var analytics = provider.InitAnalytics();
new AppStartSpan("interactive").Send();
new AppStartSpan("batch").Send();
Console.WriteLine($"Flushed: {await analytics.ForceFlush(5000)}");

class AppStartSpan : AnalyticSpanBase
{
    public AppStartSpan(string mode) : base("app.start")
    {
        AddData("Platform", Environment.OSVersion.Platform.ToString());
        AddData("Mode", mode);
        AddData("MachineName", Environment.MachineName);
    }
}
