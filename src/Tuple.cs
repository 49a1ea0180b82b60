/*
 * Mutable pairs and triples with value equality, where each class also acts as an
 * IEqualityComparer for its own type. Components are compared with EqualityComparer.Default,
 * hashes XOR the component hashes, and == and != route to Equals after handling null. The triple
 * extends the pair and adds Third to equality and hashing.
 */
using System;
using System.Collections.Generic;

public class Tuple<T1, T2> : IEqualityComparer<Tuple<T1,T2>>
{
    public Tuple (T1 first, T2 second)
    {
        First = first;
        Second = second;
    }

    /// <summary>
    /// Because the components are settable, changing one on a tuple already used as a dictionary or
    /// set key changes its hash and equality.
    /// </summary>
    public T1 First { get; set; }
    public T2 Second { get; set; }

    public bool Equals (Tuple<T1, T2> x, Tuple<T1, T2> y)
    {
        return EqualityComparer<T1>.Default.Equals(x.First, y.First)
            && EqualityComparer<T2>.Default.Equals(x.Second, y.Second);
    }

    public override bool Equals(object obj)
    {
        return obj is Tuple<T1,T2> ? Equals(this, (Tuple<T1,T2>)obj) : false;
    }

    public int GetHashCode (Tuple<T1, T2> obj)
    {
        return EqualityComparer<T1>.Default.GetHashCode(First)
            ^ EqualityComparer<T2>.Default.GetHashCode(Second);
    }

    public override int GetHashCode()
    {
        return GetHashCode(this);
    }

    public static bool operator == (Tuple<T1,T2> left, Tuple<T1,T2> right)
    {
        // The casts to object avoid recursing into this operator. A null right with a non-null
        // left reaches Equals(object), whose type test returns false.
        if ((object)left == null && (object)right == null) { return true; }
        if ((object)left == null) { return false; }
        return left.Equals(right);
    }

    public static bool operator != (Tuple<T1,T2> left, Tuple<T1,T2> right)
    {
        return !(left == right);
    }
}

public class Tuple<T1, T2, T3> : Tuple<T1,T2>, IEqualityComparer<Tuple<T1, T2, T3>>
{
    public Tuple(T1 first, T2 second, T3 third) : base(first, second)
    {
        Third = third;
    }

    public T3 Third { get; set; }

    public bool Equals(Tuple<T1, T2, T3> x, Tuple<T1, T2, T3> y)
    {
        return EqualityComparer<T1>.Default.Equals(x.First, y.First)
            && EqualityComparer<T2>.Default.Equals(x.Second, y.Second)
            && EqualityComparer<T3>.Default.Equals(x.Third, y.Third);
    }

    public override bool Equals(object obj)
    {
        return obj is Tuple<T1,T2,T3> ? Equals(this, (Tuple<T1,T2,T3>)obj) : false;
    }

    public int GetHashCode(Tuple<T1, T2, T3> obj)
    {
        return EqualityComparer<T1>.Default.GetHashCode(First)
            ^ EqualityComparer<T2>.Default.GetHashCode(Second)
            ^ EqualityComparer<T3>.Default.GetHashCode(Third);
    }

    public override int GetHashCode()
    {
        return GetHashCode(this);
    }

    public static bool operator == (Tuple<T1,T2,T3> left, Tuple<T1,T2,T3> right)
    {
        // Same null handling as the pair's operator, but Equals here also compares Third.
        if ((object)left == null && (object)right == null) { return true; }
        if ((object)left == null) { return false; }
        return left.Equals(right);
    }

    public static bool operator != (Tuple<T1,T2,T3> left, Tuple<T1,T2,T3> right)
    {
        return !(left == right);
    }
}
