using System;
using System.Threading;
using Obdalia;
using Xunit;

// Mtasc.Close forgets every handle, so the tests that use handles stay in this one class,
// which xunit runs one test at a time.
public class RuntimeTests
{
	private const MtdCtrlLog.MtdCtrlDataType Acd = MtdCtrlLog.MtdCtrlDataType.ACD;
	private const MtdCtrlLog.MtdCtrlDataType Acr = MtdCtrlLog.MtdCtrlDataType.ACR;
	private const MtdCtrlLog.MtdCtrlDataType Dacdr = MtdCtrlLog.MtdCtrlDataType.DACDR;
	private const MtdCtrlLog.MtdCtrlDataType Speed = MtdCtrlLog.MtdCtrlDataType.SPEED;

	[Fact]
	public void HandlesAreGotAndReleased()
	{
		UInt32 a = Mtasc.GetObjPtr("drv1");
		UInt32 b = Mtasc.GetObjPtr("drv2");
		Assert.NotEqual(0u, a);
		Assert.NotEqual(0u, b);
		Assert.NotEqual(a, b);
		Assert.Equal(0u, Mtasc.GetObjPtr(""));
		Mtasc.ReleaseObjPtr(a);
		Mtasc.ReleaseObjPtr(b);
	}

	[Fact]
	public void TraceReadFollowsTheRingAcrossWraps()
	{
		using (MtdCtrlLog log = new MtdCtrlLog(256, "drv1"))
		{
			Assert.Equal(0, log.TraceRead(Acd, Acr, 3, 1));
			Double last = -1;
			int total = 0;
			while (total <= 300)
			{
				Thread.Sleep(40);
				int n = log.TraceRead(Acd, Acr, 3, 1);
				for (int j = 0; j < n; j++)
				{
					Double cycle = Math.Floor(log.data0[j] / 100);
					if (last >= 0)
						Assert.Equal(last + 1, cycle);
					last = cycle;
					Assert.Equal(cycle * 100 + 13, log.data0[j]);
					Assert.Equal(cycle * 100 + 23, log.data1[j]);
				}
				total += n;
			}

			int count = log.TraceRead(Acd, Acr, 3, 1);
			Double[] cycles = (Double[])log.data0.Clone();
			Thread.Sleep(40);
			Assert.Equal(count, log.TraceRead(Dacdr, Speed, 3, 0));
			for (int j = 0; j < count; j++)
			{
				Assert.Equal(cycles[j] + 20, log.data0[j]);
				Assert.Equal(cycles[j] + 30, log.data1[j]);
			}
		}

		// A log smaller than what the ring gained keeps the first size entries.
		using (MtdCtrlLog small = new MtdCtrlLog(4, "drv1"))
		{
			small.TraceRead(Acd, Acr, 0, 1);
			Thread.Sleep(40);
			Assert.True(small.TraceRead(Acd, Acr, 0, 1) > 4);
			Assert.Equal(small.data0[0] + 300, small.data0[3]);
		}
	}

	[Fact]
	public void CloseStopsTheTrace()
	{
		MtdCtrlLog log = new MtdCtrlLog(256, "drv1");
		log.TraceRead(Acd, Acr, 0, 1);
		Thread.Sleep(20);
		Mtasc.Close();
		Thread.Sleep(20);
		Assert.Equal(0, log.TraceRead(Acd, Acr, 0, 1));
		log.Dispose();
		// A second Dispose must not free the buffers again.
		log.Dispose();
	}
}
