// Stand-in for the Unity.Microsoft.Logging package (LoggingExtension), which no registry serves here.
// A Unity 5.11 container extension that hands every constructor parameter, property or field of type
// Microsoft.Extensions.Logging.ILogger a logger from the given ILoggerFactory, named after the type
// being built, and every ILogger<T> a Logger<T> from the same factory.
using System;
using Microsoft.Extensions.Logging;
using Unity.Builder;
using Unity.Extension;
using Unity.Policy;
using Unity.Resolution;

namespace Unity.Microsoft.Logging
{
    public class LoggingExtension : UnityContainerExtension
    {
        public LoggingExtension() : this(new LoggerFactory())
        {
        }

        public LoggingExtension(ILoggerFactory factory)
        {
            LoggerFactory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public ILoggerFactory LoggerFactory { get; }

        protected override void Initialize()
        {
            Context.Policies.Set(typeof(ILogger), typeof(ResolveDelegateFactory), (ResolveDelegateFactory)GetLoggerResolver);
            Context.Policies.Set(typeof(ILogger<>), typeof(ResolveDelegateFactory), (ResolveDelegateFactory)GetGenericLoggerResolver);
        }

        private ResolveDelegate<BuilderContext> GetLoggerResolver(ref BuilderContext context)
        {
            // The resolver is kept with the (implicit) ILogger registration and reused for every type
            // that asks for one, so the category is read from each resolve's context.
            return (ref BuilderContext c) => c.DeclaringType == null
                ? LoggerFactory.CreateLogger(nameof(LoggingExtension))
                : LoggerFactory.CreateLogger(c.DeclaringType);
        }

        private ResolveDelegate<BuilderContext> GetGenericLoggerResolver(ref BuilderContext context)
        {
            var loggerType = typeof(Logger<>).MakeGenericType(context.Type.GetGenericArguments()[0]);
            return (ref BuilderContext c) => Activator.CreateInstance(loggerType, LoggerFactory);
        }
    }
}
