/*
 * Builds a class object from named members and looks one up by a differently cased name, shows an
 * array's default and set slots and the exception from an out-of-range Set, then reads a drive
 * trace twice.
 */
using System;
using System.Threading;
using Obdalia;

class Program
{
	static void Main()
	{
		// A class object whose slot 0 holds its named members.
		MtObject members = new MtObject(null, MtObject.MtType.systemObj, 2);
		MtObject speed = new MtObject(1500, MtObject.MtType.dwrd, 0);
		speed.name = "Speed";
		MtObject ratio = new MtObject(0.25, MtObject.MtType.dbl, 0);
		ratio.name = "Ratio";
		members.Set(0, speed);
		members.Set(1, ratio);
		MtObject axis = new MtObject(members, MtObject.MtType.classObj, 0);
		Console.WriteLine("axis.m(\"speed\").name = {0}, value = {1}", axis.m("speed").name, axis.mo("speed"));

		MtObject values = new MtObject(null, MtObject.MtType.dbl, 4);
		values.Set(2, 3.5);
		Console.WriteLine("values: {0} {1} {2} {3}", values.mo(0), values.mo(1), values.mo(2), values.mo(3));
		try
		{
			// Index 4 is one past the four slots, so Set throws MtascException.
			values.Set(4, 1.0);
		}
		catch (MtascException e)
		{
			Console.WriteLine("Set(4, o): {0} ({1})", e.Message, e.excType);
		}

		MtdCtrlLog log = new MtdCtrlLog(256, "drive1");
		log.TraceRead(MtdCtrlLog.MtdCtrlDataType.ACD, MtdCtrlLog.MtdCtrlDataType.ACR, 0, 1);
		Thread.Sleep(100);
		int n = log.TraceRead(MtdCtrlLog.MtdCtrlDataType.ACD, MtdCtrlLog.MtdCtrlDataType.ACR, 0, 1);
		Console.WriteLine("trace: {0} new entries, first ACD {1}, ACR {2}", n, log.data0[0], log.data1[0]);
		// With 0 as the last argument the same entries are read again as two other data types, so
		// the count matches the previous call.
		n = log.TraceRead(MtdCtrlLog.MtdCtrlDataType.DACDR, MtdCtrlLog.MtdCtrlDataType.SPEED, 0, 0);
		Console.WriteLine("same {0} entries, first DACDR {1}, SPEED {2}", n, log.data0[0], log.data1[0]);
		log.Dispose();
		Mtasc.Close();
	}
}
