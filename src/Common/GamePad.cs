/*
 * Plain mutable value holding six integer axes, a hat value and an unsigned mask.
 */
using System;


namespace BrilaLix.hyperDroid.Common
{
    public struct GamePad
    {
        public int X;
        public int Y;
        public int Z;
        public int Rx;
        public int Ry;
        public int Rz;
        public int Hat;
        public UInt32 Mask;
    }
}
