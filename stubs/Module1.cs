// Stand-in for the native Mtasc runtime and the drive it talks to, which are not to be had here.
// It holds only the members that src/MtascDN.cs calls. Each drive object is simulated: from the
// moment its handle is got, it writes one entry per control cycle into its 256-entry trace ring.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Obdalia
{
	public enum MtdCtrlDataType
	{
		ACD = 1,
		ACR,
		DACDR,
		SPEED
	} // MtdCtrlDataType

	public static class Module1
	{
		private class Drive
		{
			public Stopwatch clock = Stopwatch.StartNew();
			public Int64 newest;
		} // class Drive

		private const Double CycleMs = 4.0;
		private const Int32 RingSize = 256;

		private static readonly Dictionary<UInt32, Drive> drives = new Dictionary<UInt32, Drive>();
		private static UInt32 lastHandle;

		unsafe public static void* Malloc(Int32 size)
		{
			return (Marshal.AllocHGlobal(size).ToPointer());
		} // Malloc

		unsafe public static void Free(void* p)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		} // Free

		unsafe public static UInt32 MtGetObj(SByte* name, Int32 mode)
		{
			String s = Marshal.PtrToStringAnsi((IntPtr)name);
			if (String.IsNullOrEmpty(s))
				return (0);

			lastHandle++;
			drives[lastHandle] = new Drive();
			return (lastHandle);
		} // MtGetObj

		public static void MtReleaseObj(UInt32 obj)
		{
			drives.Remove(obj);
		} // MtReleaseObj

		public static void MtClose()
		{
			drives.Clear();
		} // MtClose

		// The value an entry holds for a data type: its cycle number, the type and lai.
		private static Double EntryValue(Int64 cycle, MtdCtrlDataType type, UInt32 lai)
		{
			return (cycle * 100.0 + (Int32)type * 10 + lai);
		} // EntryValue

		unsafe public static Int32 MtdCtrlLogTraceRead(UInt32 obj, MtdCtrlDataType type0, MtdCtrlDataType type1,
			Int32 iSrcPrv, UInt32 lai, Double* buf0, Double* buf1, UInt32 readNewFlag)
		{
			Drive d;
			if (!drives.TryGetValue(obj, out d))
				return (iSrcPrv);

			if (readNewFlag != 0)
				d.newest = (Int64)(d.clock.Elapsed.TotalMilliseconds / CycleMs);

			Int32 iSrc = (Int32)(d.newest % RingSize);
			if (iSrcPrv >= 0)
			{
				Int32 count = (iSrc - iSrcPrv + RingSize) % RingSize;
				for (Int32 j = 0; j < count; j++)
				{
					Int64 cycle = d.newest - count + 1 + j;
					buf0[j] = EntryValue(cycle, type0, lai);
					buf1[j] = EntryValue(cycle, type1, lai);
				}
			}
			return (iSrc);
		} // MtdCtrlLogTraceRead

	} // class Module1

} // ns Obdalia
