/*
 * Persists an Alarms object as JSON text in a keyed processor value, so that a processor subclass
 * can reload it later. SaveAlarms and GetAlarms both go through FindOrCreateProcessorValue, which
 * creates and saves an empty record for a new key. The first GetAlarms on a new key therefore
 * returns null.
 */
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Mongoose.Common;
using Mongoose.Common.Data;
using Mongoose.Process;
using SxL.Common;
using System.Linq;
using System.Web.Script.Serialization;

namespace BRARETIA.TeltonikaSMSAlarmConnector
{
     

    public abstract class DataStore : Processor
    {
        public Alarms GetAlarms(string processorName)
        {

            ProcessorValue fileData = FindOrCreateProcessorValue(processorName);
            string AlarmsJSON = fileData.Value;

            JavaScriptSerializer SerializeData = new JavaScriptSerializer();
            // Null or empty stored text, as on a freshly created record, yields null rather than
            // an empty Alarms.
            if (!string.IsNullOrEmpty(AlarmsJSON))
            {
                return SerializeData.Deserialize<Alarms>(AlarmsJSON);
            }
            return null;

        }

        public void SaveAlarms(Alarms item, string processorName)
        {
            string AlarmsJSON =  item.ToJSON();
            Logger.LogDebug(LogCategory.Processor, AlarmsJSON);

            ProcessorValue fileData = FindOrCreateProcessorValue(processorName);
            fileData.Value = AlarmsJSON;
            ProcessorValueSource.Save();
        }

        #region Private Methods

       /// <summary>
       /// A null group or aggregate acts as a wildcard, so the first record with a matching key
       /// wins whatever its group. The lookup scans every item in turn.
       /// </summary>
       protected ProcessorValue FindOrCreateProcessorValue(string key, string group = null, string aggregate = null)
        {
            //find by key
            ProcessorValue fileData = ProcessorValueSource.Items.FirstOrDefault(x => x.Key == key && (group == null || x.Group == group) && (aggregate == null || x.Aggregate == aggregate));

            //if not found, create it
            if (fileData == null)
            {
                fileData = new ProcessorValue() { Key = key, Group = group, Aggregate = aggregate };
                ProcessorValueSource.Add(fileData);
                ProcessorValueSource.Save();
            }

            //return
            return fileData;
        }
        #endregion
    }
}
