/*
 * An immutable pair with value equality, hashing and ordering, plus a static factory and a
 * hash-mixing helper. Public Equals, GetHashCode and IComparable.CompareTo each hand off to a
 * private overload that uses the default object comparer. That comparer treats each component as
 * an object. Both comparison and equality look at the first component and only reach the second
 * when the first matches.
 */
namespace TORVALIX.Messaging
{
  public static class Tuple
  {
    internal static int CombineHashCodes(int h1, int h2)
    {
      // Shifting left by five and adding h1 gives h1 * 33, which wraps on overflow, and the result
      // is then XORed with h2; for example, h1 = 1 and h2 = 2 gives 33 ^ 2 = 35.
      return ((h1 << 5) + h1) ^ h2;
    }

    public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
    {
      return new Tuple<T1, T2>(item1, item2);
    }
  }

  [System.Serializable]
  public class Tuple<T1, T2> : System.IComparable
  {
    private readonly T1 _item1;
    private readonly T2 _item2;

    public Tuple(T1 item1, T2 item2)
    {
      _item1 = item1;
      _item2 = item2;
    }

    /// <summary>
    /// Gets the value of the current tuple's first component.
    /// </summary>
    /// 
    /// <returns>
    /// The value of the current tuple's first component.
    /// </returns>
    public T1 Item1
    {
      get { return _item1; }
    }

    /// <summary>
    /// Gets the value of the current tuple's second component.
    /// </summary>
    /// 
    /// <returns>
    /// The value of the current tuple's second component.
    /// </returns>
    public T2 Item2
    {
      get { return _item2; }
    }


    public override bool Equals(object obj)
    {
      return Equals(obj, System.Collections.Generic.EqualityComparer<object>.Default);
    }

    private bool Equals(object other, System.Collections.IEqualityComparer comparer)
    {
      if (other == null)
        return false;

      // A Tuple with different type arguments fails this cast, so it is reported as unequal rather
      // than causing an exception.
      var objTuple = other as Tuple<T1, T2>;

      if (objTuple == null)
        return false;

      if (!comparer.Equals(_item1, objTuple._item1))
        return false;

      return comparer.Equals(_item2, objTuple._item2);
    }

    private int CompareTo(object other, System.Collections.IComparer comparer)
    {
      // A null argument sorts before every tuple, so the result is positive.
      if (other == null)
        return 1;

      var objTuple = other as Tuple<T1, T2>;
      // Unlike Equals, comparing against an object of another type throws instead of returning a
      // result.
      if (objTuple == null)
        throw new System.ArgumentException("Tuple is incorrect type.");

      var i = comparer.Compare(_item1, objTuple._item1);

      // The second components decide the order only when the first components tie.
      if (i != 0)
        return i;

      return comparer.Compare(_item2, objTuple._item2);
    }

    int System.IComparable.CompareTo(object obj)
    {
      return CompareTo(obj, System.Collections.Generic.Comparer<object>.Default);
    }

    private int GetHashCode(System.Collections.IEqualityComparer comparer)
    {
      return Tuple.CombineHashCodes(comparer.GetHashCode(_item1), comparer.GetHashCode(_item2));
    }

    public override int GetHashCode()
    {
      return GetHashCode(System.Collections.Generic.EqualityComparer<object>.Default);
    }

    public override string ToString()
    {
      var sb = new System.Text.StringBuilder();
      // The result has the form "(a, b)"; a null component adds no text, so it shows up as, for
      // example, "(, 5)".
      sb.Append("(");
      return ToString(sb);
    }

    private string ToString(System.Text.StringBuilder sb)
    {
      sb.Append(_item1);
      sb.Append(", ");
      sb.Append(_item2);
      sb.Append(")");
      return sb.ToString();
    }
  }
}
