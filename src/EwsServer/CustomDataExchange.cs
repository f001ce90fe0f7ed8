/*
 * Swaps the data exchange's set-values processor for CustomSetValuesProcessor, so set-values
 * requests are handled by it.
 */
using Ews.Server.Contract.Processor;
using Mongoose.Ews.Server;

namespace BRARETIA.TeltonikaSMSAlarmConnector.EwsServer
{
    public class CustomDataExchange : MongooseDataExchange
    {
        protected override SetValuesProcessor CreateSetValuesProcessor()
        {
            return new CustomSetValuesProcessor();
        }

    }
}
