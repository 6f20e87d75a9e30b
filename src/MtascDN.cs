/*
 * Wraps a native runtime reached through Module1. MtObject stores a scalar or an array of values
 * in MtObjectAE slots, and for class objects it finds members by name. MtdCtrlLog holds a runtime
 * handle and two native double buffers, and copies new trace samples from them into managed
 * arrays. Mtasc provides static calls to get and release handles and to close the runtime, plus a
 * delegate type for callbacks. CMtAppProp is a settings struct with fixed field order, and
 * MtascException carries an error type code.
 */
using System;
using System.Runtime.InteropServices;

namespace Obdalia
{
	public class MtascException : ApplicationException
	{
		public enum MtExceptionType
		{
			errMtasc = 0x00000001,
			undefClassDscr = 0x00000002
		}

		/// <summary>
		/// Only the two-argument constructor changes this from errMtasc.
		/// </summary>
		public MtExceptionType excType = MtExceptionType.errMtasc;

		public MtascException(String message, MtExceptionType t)
			: base(message)
		{
			excType = t;
		}

		public MtascException(String message, Exception inner)
			: base(message, inner) { }

		public MtascException(String message)
			: base(message) { }

	} // class MtascException

	public class MtObjectAE
	{
		protected Object m_obj;

		public Object obj
		{
			get
			{
				return (m_obj);
			}
		} // getobj

		public MtObjectAE()
		{
			m_obj = new Object();
		}

		public void Set(Object o)
		{
			m_obj = o;
		} // Set

	} // class MtObjectAE

	public class MtObject
	{
		public enum MtType
		{
			systemObj = 0,                    // 0x00000000
			mtObjArray = -1,                  // 0xffffffff
			undef = 0x01,
			chr = 0x00000020,
			wrd = 0x00000040,
			dwrd = 0x00010000,
			int64 = 0x8000000,
			dbl = 0x00000080,
			obj = 0x00040000,
			str = 0x00800020,                 // chr + 0x00800000
			macro = 0x00820020,               // str + 0x00020000
			undefClassReport = 0x01800020,    // chr + 0x01800000
			classObj = 0x00100000,            // 0x00100000
			classDscr = 0x00080000,           // 0x00080000
			classContainer = 0x400000         // 0x00400000
		}; // MtType

		public int arySize;
		public String name;
		public MtType type;
		public String className;
		private MtObjectAE[] m_ary;

		/// <summary>
		/// A dim of 0 means a scalar: arySize stays 0 but one slot is still allocated. Numeric
		/// types start as a zero of matching width, and a non-null o then overwrites every slot
		/// with that same reference. For example, dim 3 with dwrd and no o gives arySize 3 and
		/// three Int32 zeros.
		/// </summary>
		public MtObject(object o, MtType t, int dim)
		{
			if (dim == 0)
			{
				arySize = 0;
				dim = 1;
			}
			else
				arySize = dim;

			m_ary = new MtObjectAE[dim];
			type = t;

			for (int j = 0; j < dim; j++)
			{
				m_ary[j] = new MtObjectAE();
				if (type == MtType.systemObj)
					m_ary[j].Set(new Object());

				else if (type == MtType.chr)
					m_ary[j].Set((Byte)0);

				else if (type == MtType.wrd)
					m_ary[j].Set((Int16)0);

				else if (type == MtType.dwrd)
					m_ary[j].Set((Int32)0);

				else if (type == MtType.int64)
					m_ary[j].Set((Int64)0);

				else if (type == MtType.dbl)
					m_ary[j].Set((Double)0);

				if (o != null)
					m_ary[j].Set(o);
			}
		}

		// c'tor: default
		public MtObject()
		{
			// The slot is left null here and is created lazily by Set.
			m_ary = new MtObjectAE[1];
			arySize = 0;
			type = MtType.systemObj;
		} // c'tor

		public void Set(object o)
		{
			// A nonzero arySize means the object was built as an array with dim above 0.
			if (arySize != 0)
			{
				throw new MtascException("Set(o): Illegal for arrays");
			}

			if (m_ary[0] == null)
				m_ary[0] = new MtObjectAE();
			m_ary[0].Set(o);

		} // Set

		public void Set(int i, object o)
		{
			// Index 0 passes for scalars, whose arySize is 0 but which still own slot 0.
			if (i > 0)
			{
				if (i >= arySize)
					throw new MtascException("Set(i,o): Illegal index");
			}

			if (m_ary[i] == null)
				m_ary[i] = new MtObjectAE();
			m_ary[i].Set(o);

		} // Set

		public MtObject m(int i)
		{
			// Returns null when the slot is empty or its value is not an MtObject.
			return (
				((i == 0 || i < arySize) && m_ary[i] != null) ?
				(m_ary[i].obj as MtObject) :
				(null)
			);
		} // m

		public MtObject m(string na)
		{
			int j;
			MtObject s = null;
			MtObjectAE[] h = null;
			// Only scalar class descriptors and class objects are searched. Their slot 0 holds an
			// MtObject whose slots are the members, and the first member whose name matches
			// ignoring case wins.
			if (arySize == 0 && (type == MtType.classDscr || type == MtType.classObj))
			{
				s = (m_ary[0].obj as MtObject);
				h = (s == null) ? new MtObjectAE[0] : s.m_ary;

				for (j = 0; j < h.Length; j++)
				{
					MtObject m = (h[j].obj as MtObject);
					if (m != null && String.Compare(m.name, na, true) == 0)
					{
						return (m);
					}
				} // for
			} // if

			return (null);
		} // m

		public Object mo(int i)
		{
			Object ret;
			if ((i == 0 || i < arySize) && m_ary[i] != null)
				ret = m_ary[i].obj;
			else
				ret = null;
			return (ret);
		} // mo

		public Object mo(string na)
		{
			// m returns null when no name matches, and so does mo.
			MtObject member = m(na);
			// The member's value is whatever its slot 0 holds.
			return (member == null ? null : member.m_ary[0].obj);
		} // mo

		public Object obj
		{
			get
			{
				// A single slot yields its value, but several slots yield the MtObjectAE array
				// itself rather than the values.
				if (m_ary.GetLength(0) == 1)
				{
					return (m_ary[0] == null ? null : m_ary[0].obj);
				}

				else if (m_ary.GetLength(0) > 1)
				{
					return (m_ary);
				} // if

				return (null);
			}
		} // obj

	} // class MtObject

	public class MtdCtrlLog : IDisposable
	{
		public enum MtdCtrlDataType
		{
			ACD = 1,
			ACR,
			DACDR,
			SPEED
		} // MtdCtrlDataType

		// Hilfsvariable
		private UInt32 pMtdrv;
		private Boolean disposed;

		private Int32 iSrc;
		private Int32 iSrcPrv;

		/// <summary>
		/// Each native buffer is 2048 bytes, room for 256 doubles, which matches the wrap by 256 in
		/// TraceRead.
		/// </summary>
		unsafe private double* ptrDbl0;
		unsafe private double* ptrDbl1;

		// Public variables:
		public UInt32 size;
		public Double[] data0;
		public Double[] data1;

		/// <summary>
		/// size sets the length of the managed arrays. The driver name is passed to the native
		/// lookup as a temporary ANSI string, which is freed right after the call.
		/// </summary>
		unsafe public MtdCtrlLog(UInt32 size, String drv)
		{
			this.size = size;
			data0 = new Double[size];
			data1 = new Double[size];

			ptrDbl0 = (Double*)Module1.Malloc(2048);
			ptrDbl1 = (Double*)Module1.Malloc(2048);

			IntPtr _mem = Marshal.StringToHGlobalAnsi(drv);
			pMtdrv = Module1.MtGetObj((SByte*)_mem.ToPointer(), 0);
			Marshal.FreeHGlobal(_mem);

			// First call:
			iSrcPrv = -1;
			iSrc = -1;
		}

		unsafe private void Destructor()
		{
			Module1.Free(ptrDbl0);
			Module1.Free(ptrDbl1);
			Module1.MtReleaseObj(pMtdrv);
		}

		/// <summary>
		/// With a nonzero readNewFlag the read index advances, and the result is the number of new
		/// entries modulo 256. For example, a previous index of 250 and a new one of 4 gives -246 +
		/// 256 = 10. With the flag at 0 the indexes stay as they are, so the same count is copied
		/// again.
		/// </summary>
		unsafe public int TraceRead(MtdCtrlDataType type0, MtdCtrlDataType type1, UInt32 lai, UInt32 readNewFlag)
		{
			if (readNewFlag != 0)
			{
				iSrcPrv = iSrc;
				iSrc = (Int32)Module1.MtdCtrlLogTraceRead(pMtdrv, (Obdalia.MtdCtrlDataType)type0, (Obdalia.MtdCtrlDataType)type1, iSrcPrv, lai, ptrDbl0, ptrDbl1, readNewFlag);
			}
			else
				Module1.MtdCtrlLogTraceRead(pMtdrv, (Obdalia.MtdCtrlDataType)type0, (Obdalia.MtdCtrlDataType)type1, iSrcPrv, lai, ptrDbl0, ptrDbl1, readNewFlag);

			int result = 0;
			if (iSrcPrv >= 0)
				result = (iSrc - iSrcPrv);

			if (result < 0)
				result += 256;

			// Only the first size entries fit into data0 and data1.
			for (int j = 0; j < result && j < size; j++)
			{
				data0[j] = ptrDbl0[j];
				data1[j] = ptrDbl1[j];
			}
			return (result);
		} // TraceRead

		/// <summary>
		/// Native buffers and the runtime object are freed only on the first Dispose(true), because
		/// there is no finalizer path.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			// The disposed flag keeps a second Dispose from freeing the native memory twice.
			if (disposing && !disposed)
			{
				Destructor();
				disposed = true;
			} // if
		} // Dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	} // class MtdCtrlLog

	public class Mtasc
	{
		public enum DCallerType
		{
			print = 1,
			grGetHdc = 2,
			grGetHdcCrc = 3,
			grReleaseHdc = 4,
			grReleaseHdcCrc = 5,
			grClear = 6,
			grSetColor = 7,
			g3MoveTo = 8,
			grLineTo = 9,
			grLineToA = 10
		}; // DCallerType

		// ------------------
		// Als Member:
		//

		public static ValueType prop;
		/// <summary>
		/// The host assigns this static delegate; the class itself never calls it.
		/// </summary>
		public static CAppDelegates_FuncType CAppDelegates_Func;

		// void* GetObjPtr(char *cmd);
		unsafe public static UInt32 GetObjPtr(String cmd)
		{
			UInt32 ret;
			IntPtr _mem;
			// The handle returned here must later be passed to ReleaseObjPtr.
			_mem = Marshal.StringToHGlobalAnsi(cmd);
			ret = Module1.MtGetObj((SByte*)_mem.ToPointer(), 0);
			Marshal.FreeHGlobal(_mem);

			return (ret);

		} // GetObjPtr

		public enum DrvAccessMode
		{
			ReadOnly = 0x01,
			ReadWrite = 0x02
		} // DrvAccessMode

		// ReleaseObjPtr(UInt32 obj)
		public static void ReleaseObjPtr(UInt32 obj)
		{
			Module1.MtReleaseObj(obj);
		} // ReleaseObjPtr

		// Close():
		public static void Close()
		{
			Module1.MtClose();
		} // Close

		public delegate int CAppDelegates_FuncType(
			int i, DCallerType fType, int fIndex, MtObject s, int[] ptDc);

	} // class Mtasc

	/// <summary>
	/// Sequential layout keeps this field order, eight Int16 values followed by a UInt32, when the
	/// struct is handed to native code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CMtAppProp
	{
		public Int16 initialLang;
		public Int16 drvMode;
		public Int16 g3Mode;
		public Int16 execMode;
		public Int16 traceMode;
		public Int16 peekMode;
		public Int16 pad;
		public Int16 useDelegates;
		public UInt32 msgBoxStyle;
	}

} // ns Obdalia
