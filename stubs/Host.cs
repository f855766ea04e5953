// Stand-in for the host SDK (not available here): the host's own settings, context and actions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public class Setting : ISetting
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public bool Checked => Value == "true";
        public bool Enabled { get; set; } = true;
    }

    public class Settings : KeyedCollection<string, ISetting>, ISettings
    {
        public event EventHandler<SettingsInitialisedEventArgs> InitialisedForEdit;
        public event EventHandler<SettingChangingEventArgs> SettingChanging;
        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        protected override string GetKeyForItem(ISetting item) => item.Id;

        public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation = 0, string value = null) => Add(new Setting { Id = id, Value = value });
        public void AddListSetting(string id, string name, string description, ConnectorEditModes mode, string value, string[] items) => Add(new Setting { Id = id, Value = value });
        public void AddPasswordSetting(string id, string name, string description) => AddTextSetting(id, name, description);
        public void AddBrowseSetting(string id, string name, string description) => AddTextSetting(id, name, description);
        public void AddCheckBoxSetting(string id, string name, string description) => AddTextSetting(id, name, description);

        public void InitialiseForEdit() => InitialisedForEdit?.Invoke(this, new SettingsInitialisedEventArgs { ActionSettings = this });

        public void Edit(string id, string value)
        {
            this[id].Value = value;
            SettingChanging?.Invoke(this, new SettingChangingEventArgs { ActionSettings = this });
        }
    }

    public class Context : IContext
    {
        public Dictionary<string, string> Placeholders { get; } = new Dictionary<string, string>();

        public void LogDebugMessage(LogLevel level, string message) => Console.WriteLine($"{level}: {message}");
        public void LogUserErrorMessage(string message) => Console.WriteLine($"User error: {message}");
        public void LogException(LogLevel level, Exception exception) => Console.WriteLine($"{level}: {exception}");
        public string ReplacePlaceholders(string text) => Placeholders.Aggregate(text, (result, item) => result.Replace("{" + item.Key + "}", item.Value));
    }

    public class ConnectorActions : IConnectorActions
    {
        public List<(Type Action, Func<object> Create)> Registrations { get; } = new List<(Type, Func<object>)>();

        public void RegsiterType<TAction, TProvider>(Func<TProvider> create) where TProvider : TAction => Registrations.Add((typeof(TAction), () => create()));
    }
}
