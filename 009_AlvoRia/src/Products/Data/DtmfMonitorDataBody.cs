/*
 * Parses a message into byte pairs, each turned into a DtmfMonitorData.
 */
using System.Collections.Generic;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.AlarmSimulator;

namespace AlvoRia.Products.Data
{
    public class DtmfMonitorDataBody : SerialDataCommandResponse
    {
        public List<DtmfMonitorData> DtmfMonitorDataList = new List<DtmfMonitorData>();
        
        public DtmfMonitorDataBody()
        {
        }

        public DtmfMonitorDataBody(SlProtocolMessage message)
        {
            if (message.Data.Count < 5)
                return;

            // Pairs start at index 2, and a pair starts only below Count - 1: with 7 data bytes,
            // pairs (2,3) and (4,5) are read and byte 6 is not. Fewer than 5 bytes leave the list
            // empty.
            for (var i = 2; i < message.Data.Count - 1; i += 2)
                DtmfMonitorDataList.Add(new DtmfMonitorData(message.Data[i], message.Data[i + 1]));
        }
    }
}
