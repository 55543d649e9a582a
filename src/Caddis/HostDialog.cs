/*
 * Represents a dialog as an immutable value made of three strings and an F# list of button labels,
 * with structural equality, ordering and hashing over all four parts. Ordering checks id, title
 * and text ordinally in that order, and compares the button list only when all three match. The
 * button list is handled through F# generic comparison and equality, with the caller's comparer
 * where an overload takes one and F#'s generic comparer or equality otherwise.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis;

/// <summary>
/// A dialog the host presents: an identifier, a title, body text and the labels of its buttons.
/// </summary>
[Serializable]
public sealed class HostDialog : IEquatable<HostDialog>, IStructuralEquatable, IComparable<HostDialog>, IComparable, IStructuralComparable
{
    internal string IdValue;
    internal string TitleValue;
    internal string TextValue;
    /// <summary>
    /// Button order matters, because equality and comparison walk the list position by position, so
    /// the same labels in a different order make a different dialog.
    /// </summary>
    internal FSharpList<string> ButtonList;

    public HostDialog(string id, string title, string text, FSharpList<string> buttons)
    {
        IdValue = id;
        TitleValue = title;
        TextValue = text;
        ButtonList = buttons;
    }

    public string id => IdValue;

    public string title => TitleValue;

    public string text => TextValue;

    public FSharpList<string> buttons => ButtonList;

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<HostDialog, string>, Unit, string, string, HostDialog>("%+A")).Invoke(this);
    }

    public int CompareTo(HostDialog obj)
    {
        // Without a caller-supplied comparer, F#'s GenericComparer is passed down for the button
        // list.
        return CompareTo(obj, LanguagePrimitives.GenericComparer);
    }

    public int CompareTo(object obj)
    {
        // The cast throws InvalidCastException for an argument of another type, while null passes
        // through and sorts this instance after it.
        return CompareTo((HostDialog)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        return CompareTo((HostDialog)obj, comp);
    }

    private int CompareTo(HostDialog other, IComparer comp)
    {
        // A null dialog sorts first, and null strings sort before non-null ones under
        // CompareOrdinal.
        if (other is null)
            return 1;

        int result = string.CompareOrdinal(IdValue, other.IdValue);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(TitleValue, other.TitleValue);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(TextValue, other.TextValue);
        if (result != 0)
            return result;

        // Reached only when id, title and text are all equal; buttons ["OK"] against ["OK";
        // "Cancel"] match on the first element, then the shorter list sorts lower.
        return ButtonList.CompareTo(other.ButtonList, comp);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        int hash = 0;
        // The list is hashed with the supplied comparer while the strings use their own hashes,
        // and fields are mixed last to first.
        hash = Mix(hash, ButtonList.GetHashCode(comp));
        hash = Mix(hash, TextValue?.GetHashCode() ?? 0);
        hash = Mix(hash, TitleValue?.GetHashCode() ?? 0);
        hash = Mix(hash, IdValue?.GetHashCode() ?? 0);
        return hash;
    }

    public override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(HostDialog obj, IEqualityComparer comp)
    {
        if (obj is null)
            return false;

        // Here the button list is checked with the caller's comparer, while the three strings
        // always use ordinal string equality.
        return string.Equals(IdValue, obj.IdValue)
            && string.Equals(TitleValue, obj.TitleValue)
            && string.Equals(TextValue, obj.TextValue)
            && ButtonList.Equals(obj.ButtonList, comp);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        return obj is HostDialog other && Equals(other, comp);
    }

    public bool Equals(HostDialog obj)
    {
        if (obj is null)
            return false;

        // Without a comparer, the button list goes through F#'s generic equality intrinsic, which
        // compares it element by element.
        return string.Equals(IdValue, obj.IdValue)
            && string.Equals(TitleValue, obj.TitleValue)
            && string.Equals(TextValue, obj.TextValue)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ButtonList, obj.ButtonList);
    }

    public override bool Equals(object obj)
    {
        return obj is HostDialog other && Equals(other);
    }

    private static int Mix(int hash, int value)
    {
        // Uses the same mixing step as the other record type; starting from 0 with value 5, the
        // result is -1640531522.
        return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }
}
