/*
 * Checks that MtObject fills array slots with the zero of each type's width, reads scalars and
 * arrays back, rejects a scalar Set on an array and an index past the end, and finds class members
 * by name regardless of case.
 */
using System;
using Obdalia;
using Xunit;

public class MtObjectTests
{
	[Theory]
	[InlineData(MtObject.MtType.chr, (Byte)0)]
	[InlineData(MtObject.MtType.wrd, (Int16)0)]
	[InlineData(MtObject.MtType.dwrd, 0)]
	[InlineData(MtObject.MtType.int64, 0L)]
	[InlineData(MtObject.MtType.dbl, 0.0)]
	public void EachSlotGetsTheZeroOfItsWidth(MtObject.MtType type, Object zero)
	{
		MtObject a = new MtObject(null, type, 3);
		Assert.Equal(3, a.arySize);
		for (int i = 0; i < 3; i++)
		{
			// IsType checks the exact boxed type, so an Int32 zero would fail for wrd.
			Assert.IsType(zero.GetType(), a.mo(i));
			Assert.Equal(zero, a.mo(i));
		}
	}

	[Fact]
	public void ScalarsAndArraysReadBack()
	{
		MtObject s = new MtObject(null, MtObject.MtType.systemObj, 0);
		Assert.Equal(0, s.arySize);
		Assert.Equal(typeof(Object), s.obj.GetType());

		MtObject a = new MtObject(7, MtObject.MtType.dwrd, 2);
		Assert.Equal(7, a.mo(0));
		Assert.Equal(7, a.mo(1));
		// An index past the two slots reads as null instead of throwing.
		Assert.Null(a.mo(2));
		Assert.IsType<MtObjectAE[]>(a.obj);

		MtObject inner = new MtObject(1.5, MtObject.MtType.dbl, 0);
		MtObject outer = new MtObject(inner, MtObject.MtType.systemObj, 0);
		// On a non-array object m(0) yields the held object itself, and any other index yields
		// null.
		Assert.Same(inner, outer.m(0));
		Assert.Equal(1.5, outer.m(0).obj);
		Assert.Null(outer.m(1));

		MtObject empty = new MtObject();
		Assert.Null(empty.obj);
		Assert.Null(empty.mo(0));
	}

	[Fact]
	public void SetChecksScalarAndIndex()
	{
		MtObject s = new MtObject(null, MtObject.MtType.wrd, 0);
		s.Set(0, (Int16)5);
		Assert.Equal((Int16)5, s.obj);
		s.Set((Int16)6);
		Assert.Equal((Int16)6, s.obj);

		MtObject a = new MtObject(null, MtObject.MtType.wrd, 2);
		a.Set(1, (Int16)9);
		Assert.Equal((Int16)9, a.mo(1));
		// On an array the scalar form of Set throws errMtasc, as does index 2 on two slots.
		Assert.Equal(MtascException.MtExceptionType.errMtasc,
			Assert.Throws<MtascException>(() => a.Set((Int16)1)).excType);
		Assert.Equal(MtascException.MtExceptionType.errMtasc,
			Assert.Throws<MtascException>(() => a.Set(2, (Int16)1)).excType);
	}

	private static MtObject Member(String name, Object value)
	{
		MtObject m = new MtObject(value, MtObject.MtType.dwrd, 0);
		m.name = name;
		return (m);
	}

	[Fact]
	public void MembersAreFoundByName()
	{
		MtObject members = new MtObject(null, MtObject.MtType.systemObj, 3);
		members.Set(0, Member("Speed", 10));
		members.Set(1, Member("Accel", 20));
		members.Set(2, Member("SPEED", 30));
		MtObject klass = new MtObject(members, MtObject.MtType.classObj, 0);

		Assert.Equal("Accel", klass.m("accel").name);
		// Speed and SPEED collide when case is ignored, and the expected 10 shows the first match
		// wins.
		Assert.Equal(10, klass.mo("speed"));
		Assert.Null(klass.m("Jerk"));
		Assert.Null(klass.mo("Jerk"));
		Assert.Null(new MtObject(null, MtObject.MtType.classObj, 0).m("Speed"));
		// classDscr members are searched like classObj ones, but a systemObj holding the same
		// members is not searched.
		Assert.Equal(20, new MtObject(members, MtObject.MtType.classDscr, 0).mo("ACCEL"));
		Assert.Null(new MtObject(members, MtObject.MtType.systemObj, 0).m("Speed"));
	}
}
