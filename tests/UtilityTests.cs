/*
 * Small checks on utility types, run in the Engine collection: stored values read back unchanged,
 * shuffling keeps its elements, and hex and weak-reference helpers give their expected results.
 */
using System;
using Xunit;

[Xunit.Collection("Engine")]
public class UtilityTests
{
	[Fact]
	public void MemShuffleParamsKeepTheirValues()
	{
		var i = new MemShuffle.ParamS_int(-1234567);
		var f = new MemShuffle.ParamS_float(3.25f);
		// The values cover a negative int, a long beyond 32 bits (2^40), non-ASCII text and,
		// below, null.
		var l = new MemShuffle.ParamS_long(1L << 40);
		var s = new MemShuffle.ParamS_string("カード");
		Assert.Equal(-1234567, i.Value);
		Assert.Equal(3.25f, f.Value);
		Assert.Equal(1L << 40, l.Value);
		Assert.Equal("カード", s.Value);
		i.Value = 7;
		s.Value = null;
		Assert.Equal(7, i.Value);
		Assert.Null(s.Value);
	}

	[Fact]
	public void MemShuffleArraysKeepEachSlot()
	{
		var a = new MemShuffle.ParamS_int_array(3);
		a[0] = 5; a[2] = -9;
		// Slot 1 is never written and must read back as 0.
		Assert.Equal(new[] { 5, 0, -9 }, new[] { a[0], a[1], a[2] });
	}

	[Fact]
	public void ShuffleKeepsEveryElement()
	{
		int[] cards = { 1, 2, 3, 4, 5, 6, 7, 8 };
		// Random(3) is seeded, and sorting afterwards checks only that the same eight values
		// remain, not any particular order.
		new Random(3).Shuffle(cards);
		Array.Sort(cards);
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, cards);
	}

	[Fact]
	public void ToHexWritesTwoLowerDigitsPerByte()
	{
		// Each byte becomes two lowercase digits: 0 → "00", 255 → "ff", 10 → "0a".
		Assert.Equal("00ff0a", StringUtil.ToHex(new byte[] { 0, 255, 10 }));
	}

	[Fact]
	public void WeakReferenceGenericGivesTheTypedTarget()
	{
		var text = "held";
		var weak = new WeakReferenceGeneric<string>(text);
		Assert.Same(text, weak.Target);
		// GC.KeepAlive keeps text reachable until after the assertion, so the target cannot be
		// collected before it is read.
		GC.KeepAlive(text);
	}
}
