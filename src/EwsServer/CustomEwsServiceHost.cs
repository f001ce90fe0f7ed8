/*
 * Makes the connector's EWS server host create a CustomDataExchange as its data exchange.
 */
using Mongoose.Ews.Server;

namespace BRARETIA.TeltonikaSMSAlarmConnector.EwsServer
{
    public class CustomEwsServiceHost : EwsServiceHost
    {
        protected override MongooseDataExchange CreateDataExchange()
        {
            return new CustomDataExchange();
        }
    }
}
