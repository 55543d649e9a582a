/*
 * Holds four strings describing a command tool as an immutable value whose equality, ordering and
 * hashing all follow the field contents, so two instances built from the same strings act the same
 * as dictionary keys or in sorted collections. Ordering compares the fields ordinally in
 * declaration order and stops at the first difference, while hashing folds every field through a
 * shared mixing step.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Caddis;

/// <summary>
/// Display texts of a command tool: its description, command list, selection prompt and input timeout.
/// </summary>
[Serializable]
public sealed class CommandToolTexts : IEquatable<CommandToolTexts>, IStructuralEquatable, IComparable<CommandToolTexts>, IComparable, IStructuralComparable
{
    internal string DescriptionValue;
    internal string CommandsValue;
    internal string SelectValue;
    internal string InputTimeoutValue;

    public CommandToolTexts(string description, string commands, string select, string inputTimeoutMs)
    {
        DescriptionValue = description;
        CommandsValue = commands;
        SelectValue = select;
        // The timeout is stored exactly as given, with no parsing or check, so it compares and
        // hashes as text rather than as a number.
        InputTimeoutValue = inputTimeoutMs;
    }

    public string description => DescriptionValue;

    public string commands => CommandsValue;

    public string select => SelectValue;

    public string inputTimeoutMs => InputTimeoutValue;

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<CommandToolTexts, string>, Unit, string, string, CommandToolTexts>("%+A")).Invoke(this);
    }

    public int CompareTo(CommandToolTexts obj)
    {
        // Any instance sorts after null, and string.CompareOrdinal likewise ranks a null field
        // before any non-null one, while two null fields count as equal.
        if (obj is null)
            return 1;

        int result = string.CompareOrdinal(DescriptionValue, obj.DescriptionValue);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(CommandsValue, obj.CommandsValue);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(SelectValue, obj.SelectValue);
        if (result != 0)
            return result;

        // Because the comparison is ordinal text, "900" sorts after "1000": the first characters
        // differ and '9' is greater than '1'.
        return string.CompareOrdinal(InputTimeoutValue, obj.InputTimeoutValue);
    }

    public int CompareTo(object obj)
    {
        // The cast throws InvalidCastException for an argument of another type, while a null
        // argument stays null and yields 1 above.
        return CompareTo((CommandToolTexts)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        // The comparer argument is ignored, so the ordinal comparison is used whatever the caller
        // passes.
        return CompareTo((CommandToolTexts)obj);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        int hash = 0;
        // Fields are mixed last to first, a null field contributes 0, and the comparer is never
        // consulted.
        hash = Mix(hash, InputTimeoutValue?.GetHashCode() ?? 0);
        hash = Mix(hash, SelectValue?.GetHashCode() ?? 0);
        hash = Mix(hash, CommandsValue?.GetHashCode() ?? 0);
        hash = Mix(hash, DescriptionValue?.GetHashCode() ?? 0);
        return hash;
    }

    public override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(CommandToolTexts obj, IEqualityComparer comp)
    {
        // The comparer is ignored here too, so this gives the same answer as the plain Equals
        // overload.
        return Equals(obj);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        return obj is CommandToolTexts other && Equals(other, comp);
    }

    public bool Equals(CommandToolTexts obj)
    {
        if (obj is null)
            return false;

        return string.Equals(DescriptionValue, obj.DescriptionValue)
            && string.Equals(CommandsValue, obj.CommandsValue)
            && string.Equals(SelectValue, obj.SelectValue)
            && string.Equals(InputTimeoutValue, obj.InputTimeoutValue);
    }

    public override bool Equals(object obj)
    {
        return obj is CommandToolTexts other && Equals(other);
    }

    private static int Mix(int hash, int value)
    {
        // Shifts the running hash both ways, then adds the new value and a fixed constant,
        // wrapping on overflow; starting from 0 with value 5, the result is -1640531522.
        return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }
}
