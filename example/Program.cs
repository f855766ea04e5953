// The host's part: runs a job of the connector as a host does (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

/// <summary>
/// Loads the connector assembly by name and creates its first type that implements IConnector. It
/// then runs one action, chosen by args[0], and reads every later argument as name=value,
/// {placeholder}=value or a plain value.
/// </summary>
public class Program
{
    public static int Main(string[] args)
    {
        Type[] types;
        try
        {
            types = Assembly.Load("PriraTor.Connectors.MicroFocus.ContentManager").GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Types that failed to load are null in this array. IsAssignableFrom returns false for
            // null, so the search below skips them.
            types = ex.Types;
        }
        var connector = (IConnector)Activator.CreateInstance(types.First(type => typeof(IConnector).IsAssignableFrom(type)));
        var context = new Context();
        var connection = new Settings();
        // Until an action is found, settings is the same object as connection. With an unknown
        // action id, every edit and the final listing therefore go to the connection settings.
        var settings = connection;
        var actions = new ConnectorActions();
        // The steps run in host order: load, define connection settings, then register actions,
        // because the registrations are read right after.
        connector.Load(context);
        connector.SettingDefinitions(context, connection);
        connector.RegisterActions(context, actions);
        // Creates every registered action to read its descriptor and keeps the first whose Id
        // equals args[0]. Gives null when none matches.
        var provider = actions.Registrations.Select(item => item.Create()).FirstOrDefault(item => item.GetType().GetCustomAttribute<ActionDescriptorAttribute>().Id == args[0]);
        provider?.GetType().GetMethod("SettingDefinitions").Invoke(provider, new object[] { context, settings = new Settings() });
        settings.InitialiseForEdit();

        var others = new List<string>();
        foreach (var arg in args.Skip(1))
        {
            // The name is the text before the first '=' and the value is everything after it, so
            // 'Query=Title:a=b' sets Query to 'Title:a=b'.
            var name = arg.Split('=')[0];
            // A name defined by both the connection and the action goes to the connection.
            var target = connection.Contains(name) ? connection : settings;
            if (name.StartsWith("{"))
            {
                // '{Dept}=Sales' stores Sales under Dept, and ReplacePlaceholders later puts it in
                // place of {Dept}.
                context.Placeholders[name.Trim('{', '}')] = arg.Substring(name.Length + 1);
            }
            else if (target.Contains(name))
            {
                target.Edit(name, arg.Substring(name.Length + 1));
            }
            else
            {
                // Arguments that match no setting are kept in order: the import's target folder,
                // the files to upload, or the browse search text.
                others.Add(arg);
            }
        }

        var results = new List<ActionResult>();
        switch (provider)
        {
            case IJobImportDocuments import:
                Directory.CreateDirectory(others[0]);
                results.Add(import.ImportDocuments(context, connection, settings, null, null, others[0], out var path, null));
                break;
            case IUploadDocument upload:
                foreach (var file in others)
                {
                    results.Add(upload.UploadDocument(context, connection, settings, file, out var reference));
                    Console.WriteLine(reference);
                }
                break;
            case IKfiBrowse browse:
                results.Add(browse.Browse(context, connection, settings, others.FirstOrDefault(), out var items));
                items?.ToList().ForEach(item => Console.WriteLine(item.Key + "\t" + item.Value));
                break;
            // This branch is also reached when no action matched, so such a run only checks the
            // connection.
            default:
                Console.WriteLine(connector.DisplayName);
                results.Add(connector.Heartbeat(context));
                break;
        }
        results.ForEach(result => Console.WriteLine(result));
        settings.ToList().ForEach(setting => Console.WriteLine(setting.Id + "=" + setting.Value + (setting.Enabled ? "" : " (disabled)")));
        // The exit code is 1 when any action reported Error, else 0.
        return results.Contains(ActionResult.Error) ? 1 : 0;
    }
}
