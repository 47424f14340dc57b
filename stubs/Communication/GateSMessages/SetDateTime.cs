// Stand-in for the maker's device library and the gateway, which can't be had here.
using System;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetDateTime : CommandModeMessage
    {
        public SetDateTime(DateTime dateTime)
        {
            Values["DateTime"] = dateTime;
        }
    }
}
