/*
 * Registers the analytics parts as singletons that resolve one another lazily. The caller's
 * configure delegate receives a new AnalyticBuilder and the provider. The builder it returns feeds
 * the configuration, the BigQuery exporter and the AnalyticService. Nothing is built until
 * IAnalyticService is resolved, for example through InitAnalytics, which calls BuildTraceProvider
 * and so resolves the exporter.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Unity.Licensing.Analytics.Exporters;

namespace Unity.Licensing.Analytics
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddAnalytics(
            this IServiceCollection services,
            Func<AnalyticBuilder, IServiceProvider, AnalyticBuilder> configure)
        {
            // This named client is created only for the BigQuery exporter, and each of its
            // requests carries these default headers.
            services.AddHttpClient("HttpAnalyticsSink", client =>
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json; charset=utf-8");
            });

            // Every other registration sees the builder that configure returns, even if it is not
            // the instance passed in.
            services.AddSingleton(p => configure(new AnalyticBuilder(p), p));
            services.AddSingleton<IAnalyticConfiguration>(p =>
            {
                // CustomConfiguration set through WithConfiguration takes priority; otherwise the
                // host IConfiguration is used.
                return new AnalyticConfiguration(p.GetService<AnalyticBuilder>().CustomConfiguration ?? p.GetService<Microsoft.Extensions.Configuration.IConfiguration>());
            });

            services.AddSingleton(p =>
            {
                var builder = p.GetService<AnalyticBuilder>();
                return new BigQueryExporter(p.GetService<ILoggerFactory>().CreateLogger<BigQueryExporter>(), 
                    p.GetService<IAnalyticConfiguration>(),
                    p.GetService<IHttpClientFactory>().CreateClient("HttpAnalyticsSink"),
                    builder.CompositeJsonContext, 
                    builder.Header, 
                    builder.OptOutExemptList, 
                    builder.EventsSchemaProperties);
            });
            // C# evaluates arguments left to right, so BuildTraceProvider has already added its
            // exporters by the time builder.Exporters is passed.
            AddAnalyticService(services, (builder, provider) => new AnalyticService(builder.BuildTraceProvider(), builder.Exporters, builder.SourceName, builder.CorrelationId));
            return services;
        }

        /// <summary>
        /// Lets a caller register its own IAnalyticService factory. When IAnalyticService is
        /// resolved as a single service, the last registration wins.
        /// </summary>
        public static IServiceCollection AddAnalyticService(
            this IServiceCollection services,
            Func<AnalyticBuilder, IServiceProvider, IAnalyticService> configure
            )
        {
            return services.AddSingleton<IAnalyticService>(p =>
            {
                var builder = p.GetService<AnalyticBuilder>();
                return configure(builder, p);
            });
        }

        /// <summary>
        /// Resolves the analytic service, which builds and initializes it with the registered settings.
        /// </summary>
        public static IAnalyticService InitAnalytics(this IServiceProvider provider)
        {
            return provider.GetService<IAnalyticService>();
        }
    }
}
