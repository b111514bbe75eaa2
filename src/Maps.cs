/*
 * Named dictionary types that map strings to strings and strings to integers.
 */
using System.Collections.Generic;

public class StringStringMap : Dictionary<string, string>
{
    public StringStringMap() { }
}

public class StringIntegerMap : Dictionary<string, int>
{
    public StringIntegerMap() { }
}
