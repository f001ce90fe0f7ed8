// Stand-in for the host SDK's Mongoose.Common: the object factory, the prompts a processor returns,
// the JSON and text extensions, the setting attributes, and the processor value store, which keeps
// each value as a file named by its key in the folder ProcessorValues under the working directory.
using Ews.Client;
using Mongoose.Common.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace Mongoose.Common
{
    public class MongooseObjectFactory
    {
        public static MongooseObjectFactory Current { get; } = new MongooseObjectFactory();

        private readonly Dictionary<Type, Func<object>> _makers = new Dictionary<Type, Func<object>>
        {
            { typeof(IManagedEwsClient), () => new ManagedEwsClient() },
            { typeof(IProcessorValueDataSource), () => new ProcessorValueDataSource() }
        };

        public T GetInstance<T>()
        {
            return (T)_makers[typeof(T)]();
        }
    }

    public enum PromptSeverity
    {
        MayNotContinue
    }

    public class Prompt
    {
        public string Message { get; set; }
        public PromptSeverity Severity { get; set; }
    }

    public static class Extensions
    {
        public static string ToJSON(this object item)
        {
            return new JavaScriptSerializer().Serialize(item);
        }

        public static string RemoveSpaces(this string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}

namespace Mongoose.Common.Attributes
{
    public class EncryptedStringAttribute : Attribute
    {
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
        }
    }
}

namespace Mongoose.Common.Data
{
    public class ProcessorValue
    {
        public string Key { get; set; }
        public string Group { get; set; }
        public string Aggregate { get; set; }
        public string Value { get; set; }
    }

    public interface IProcessorValueDataSource
    {
        IEnumerable<ProcessorValue> Items { get; }
        void Add(ProcessorValue item);
        void Save();
    }

    public class ProcessorValueDataSource : IProcessorValueDataSource
    {
        private const string Folder = "ProcessorValues";
        private readonly List<ProcessorValue> _items;

        public ProcessorValueDataSource()
        {
            Directory.CreateDirectory(Folder);
            _items = Directory.GetFiles(Folder).Select(file => new ProcessorValue { Key = Path.GetFileName(file), Value = File.ReadAllText(file) }).ToList();
        }

        public IEnumerable<ProcessorValue> Items
        {
            get { return _items; }
        }

        public void Add(ProcessorValue item)
        {
            _items.Add(item);
        }

        public void Save()
        {
            foreach (var item in _items)
            {
                File.WriteAllText(Path.Combine(Folder, item.Key), item.Value);
            }
        }
    }
}
