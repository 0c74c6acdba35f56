/*
 * Holds the event id that is published when activation saves a newly read serial number.
 */
using System.Windows;
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;

namespace TalnoTec.Coherent
{
    public class LaserEvent
    {
        public const string EVENT_ID_SerialNumberUpdate = "EVENT_ID_SerialNumberUpdate";

        public LaserEvent()
        {
        }
    }
}
