/*
 * Three GSM states, where Undetermined is zero and so is the enum's default value.
 */
using DorroZo.Dashboard.Computers.Interfaces;
using DorroZo.Dashboard.Locations;
using DorroZo.Dashboard.Locations.Interfaces;

namespace DorroZo.Dashboard.Computers
{
    public enum GsmStatus
    {
        Undetermined= 0,
        Gsm, NonGsm
    }

   
}
