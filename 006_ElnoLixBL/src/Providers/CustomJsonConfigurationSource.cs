/*
 * Provides a JSON configuration source whose provider copies values into AppSettings, plus builder
 * extensions that register it. The shorter overloads all forward to the four-argument one with a
 * null file provider, and default optional and reloadOnChange to false. That method resolves the
 * file provider, builds the source and adds it to the builder. When the builder is built, it calls
 * Build here to create the provider.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.FileProviders;
using System.IO;

namespace ElnoLix.BL.Providers
{
    //this helps to have these addivitional settings in appSettings node without using a (keys) section
    public class CustomJsonConfigurationSource : JsonConfigurationSource
    {
        public override IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            // Keeps a file provider that was set explicitly; otherwise it takes the builder's
            // provider, against which a relative path is resolved.
            FileProvider = FileProvider ?? builder.GetFileProvider();
            return new CustomJsonConfigurationProvider(this);
        }
    }

    public static class CustomConfiguratorExtensions
    {
        public static IConfigurationBuilder AddCustomJsonFile(this IConfigurationBuilder builder, string path)
        {
            return AddCustomJsonFile(builder, provider: null, path: path, optional: false, reloadOnChange: false);
        }

        public static IConfigurationBuilder AddCustomJsonFile(this IConfigurationBuilder builder, string path, bool optional)
        {
            return AddCustomJsonFile(builder, provider: null, path: path, optional: optional, reloadOnChange: false);
        }

        public static IConfigurationBuilder AddCustomJsonFile(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
        {
            return AddCustomJsonFile(builder, provider: null, path: path, optional: optional, reloadOnChange: reloadOnChange);
        }

        public static IConfigurationBuilder AddCustomJsonFile(this IConfigurationBuilder builder, IFileProvider provider, string path, bool optional, bool reloadOnChange)
        {
            // A rooted path with no provider is split into a directory and a file name. For
            // "C:\cfg\extra.json", the physical provider serves "C:\cfg" and the path becomes
            // "extra.json".
            if (provider == null && Path.IsPathRooted(path))
            {
                provider = new PhysicalFileProvider(Path.GetDirectoryName(path));
                path = Path.GetFileName(path);
            }
            var source = new CustomJsonConfigurationSource
            {
                FileProvider = provider,
                Path = path,
                Optional = optional,
                ReloadOnChange = reloadOnChange
            };
            builder.Add(source);
            return builder;
        }
    }
}
