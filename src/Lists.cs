/*
 * Closed, non-generic list types for strings, integers, floats and doubles; the string and integer
 * lists also offer capacity and copy constructors.
 */
using System.Collections.Generic;

public class StringList : List<string>
{
	public StringList() { }
	public StringList(int capacity) : base(capacity) { }
	public StringList(StringList other) : base(other) { }
}

public class IntegerList : List<int>
{
	public IntegerList() { }
    public IntegerList(int capacity) : base(capacity) { }
    public IntegerList(IntegerList other) : base(other) { }
}

public class FloatList : List<float>
{
	public FloatList() { }
}

public class DoubleList : List<double>
{
	public DoubleList() { }
}
