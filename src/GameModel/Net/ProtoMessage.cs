/*
 * One received message: its opcode, id and arrival time, its parsed parameter and, for some
 * handlers, its raw payload slice.
 */
using System;

namespace GameModel.Net
{
    public class ProtoMessage
    {
        public short Opcode;
        public int ID;
        public DateTime Time;
        public object ParamObject;
        public byte[] Data;
        public int StartIndex;
        public int Length;
    }
}
