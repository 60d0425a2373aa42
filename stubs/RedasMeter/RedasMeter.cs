// Stand-in for the RF adapter's communication library (the maker's library and the adapter
// itself can't be had here). It holds only the members the program calls; see README.
namespace Redas.All.ClassLibrary.Comunication
{
    public class RedasMeter
    {
        public enum eCommand
        {
            CMD_ODECET = 0x01,
            CMD_RYCHLODECET = 0x02,
            CMD_GET_FAC_SET = 0x10,
            CMD_GET_FAC_SET_RF = 0x11,
            CMD_PING = 0x12,
            CMD_SET_TIMEOUT = 0x13,
            CMD_SETIM = 0x1B,
            SetRozsireny_1Bh = CMD_SETIM,
            CMD_NULOVANI_MAX_S1 = 0x21,
            CMD_CLRTAM = 0x31
        }

        public struct STR_DEVICE
        {
            public bool no_open;
            public bool no_close;
        }

        public struct STR_PARAM
        {
            public eCommand command;
            public string heslo;
            public STR_DEVICE str_device;
        }
    }
}
