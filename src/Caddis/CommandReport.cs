/*
 * Defines two record types with read-only properties. CommandStep holds a macro string, an ordered
 * list of string pairs and an optional string. CommandReport holds a list of those steps plus a
 * not-run list, arrays of created, changed and deleted ids, per-group counts and an optional
 * selection. Equality, hashing and ordering work field by field in declaration order.
 * CommandReport's versions defer to CommandStep's for each step, so the two types must keep their
 * equality and hash rules consistent with each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis;

/// <summary>
/// One step: macro text, ordered command pairs and an optional waited-at value. Two steps are equal
/// only when all three match, with the macro compared ordinally.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class CommandStep : IEquatable<CommandStep>, IStructuralEquatable, IComparable<CommandStep>, IComparable, IStructuralComparable {
	/// <summary>
	/// Compared with string.CompareOrdinal and string.Equals, so case and culture are never folded:
	/// "a" and "A" differ.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal string macroText;

	/// <summary>
	/// Order matters here: lists holding the same pairs in a different order are unequal and
	/// compare by their first differing pair.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal FSharpList<Tuple<string, string>> commandPairs;

	/// <summary>
	/// None and Some are unequal; two Some values compare by their strings.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal FSharpOption<string> waitedAtValue;

	[CompilationMapping(SourceConstructFlags.Field, 0)]
	public string macro {
		[DebuggerNonUserCode]
		get {
			return macroText;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 1)]
	public FSharpList<Tuple<string, string>> commands {
		[DebuggerNonUserCode]
		get {
			return commandPairs;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 2)]
	public FSharpOption<string> waitedAt {
		[DebuggerNonUserCode]
		get {
			return waitedAtValue;
		}
	}

	/// <summary>
	/// Stores the three references as given, with no null checks and no copying.
	/// </summary>
	[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CommandStep))]
	public CommandStep(string macro, FSharpList<Tuple<string, string>> commands, FSharpOption<string> waitedAt) {
		macroText = macro;
		commandPairs = commands;
		waitedAtValue = waitedAt;
	}

	/// <summary>
	/// Formats with the "%+A" structured printer, which writes field names and nested list
	/// contents.
	/// </summary>
	public override string ToString() {
		return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CommandStep, string>, Unit, string, string, CommandStep>("%+A")).Invoke(this);
	}

	/// <summary>
	/// Orders by macro, then commands, then waitedAt, returning at the first nonzero result. A null
	/// argument sorts below any instance, so x.CompareTo(null) is 1. Only the sign is meaningful,
	/// since CompareOrdinal may return any negative or positive number.
	/// </summary>
	public int CompareTo(CommandStep obj) {
		if (this != null) {
			if (obj != null) {
				int num;
				num = string.CompareOrdinal(macroText, obj.macroText);
				if (num < 0) {
					return num;
				}
				if (num > 0) {
					return num;
				}
				int num2;
				FSharpList<Tuple<string, string>> fSharpList = commandPairs;
				FSharpList<Tuple<string, string>> obj2 = obj.commandPairs;
				// F# lists compare element by element, each tuple comparing its first string and
				// then its second. A list that is a prefix of a longer one sorts first.
				num2 = ((IComparable<FSharpList<Tuple<string, string>>>)fSharpList).CompareTo(obj2);
				if (num2 < 0) {
					return num2;
				}
				if (num2 > 0) {
					return num2;
				}
				// Reached only when macro and commands tie; the optional value then decides
				// through the F# generic comparer.
				return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, waitedAtValue, obj.waitedAtValue);
			}
			return 1;
		}
		if (obj != null) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// The cast throws InvalidCastException for an argument that is not a CommandStep. A null
	/// argument casts fine and yields 1.
	/// </summary>
	public int CompareTo(object obj) {
		return CompareTo((CommandStep)obj);
	}

	/// <summary>
	/// Keeps the same field order as CompareTo(CommandStep), but passes the caller's comparer to
	/// the command list and the option. The macro is still compared ordinally, whatever comparer is
	/// given.
	/// </summary>
	public int CompareTo(object obj, IComparer comp) {
		CommandStep commandStep = (CommandStep)obj;
		if (this != null) {
			if ((CommandStep)obj != null) {
				int num = string.CompareOrdinal(macroText, commandStep.macroText);
				if (num < 0) {
					return num;
				}
				if (num > 0) {
					return num;
				}
				int num2;
				FSharpList<Tuple<string, string>> fSharpList = commandPairs;
				FSharpList<Tuple<string, string>> obj2 = commandStep.commandPairs;
				num2 = ((IStructuralComparable)fSharpList).CompareTo(obj2, comp);
				if (num2 < 0) {
					return num2;
				}
				if (num2 > 0) {
					return num2;
				}
				return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, waitedAtValue, commandStep.waitedAtValue);
			}
			return 1;
		}
		if ((CommandStep)obj != null) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Mixes the fields in reverse order: waitedAt, commands, macro. Each round adds the field hash
	/// to the running value shifted left 6 plus the running value shifted right 2, then adds the
	/// constant. Example: the first round starts from 0, so it yields the constant plus the
	/// waitedAt hash.
	/// </summary>
	public int GetHashCode(IEqualityComparer comp) {
		if (this != null) {
			int num = 0;
			num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, waitedAtValue) + ((num << 6) + (num >> 2)));
			num = -1640531527 + (commandPairs.GetHashCode(comp) + ((num << 6) + (num >> 2)));
			int num2 = -1640531527;
			string text = macroText;
			int num3;
			if (text != null) {
				// The macro uses the string's own hash rather than comp, which matches the ordinal
				// string.Equals used for equality.
				num3 = text.GetHashCode();
			}
			else {
				num3 = 0;
			}
			num = num2 + (num3 + ((num << 6) + (num >> 2)));
			return num;
		}
		return 0;
	}

	/// <summary>
	/// Uses F#'s generic equality comparer, so hashes agree with Equals(CommandStep), which
	/// compares lists and options structurally.
	/// </summary>
	public sealed override int GetHashCode() {
		return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
	}

	/// <summary>
	/// Checks the same fields in the same order as Equals(CommandStep), but routes lists and
	/// options through comp. It stops at the first mismatch.
	/// </summary>
	public bool Equals(CommandStep obj, IEqualityComparer comp) {
		if (this != null) {
			if (obj != null) {
				if (string.Equals(macroText, obj.macroText)) {
					FSharpList<Tuple<string, string>> fSharpList = commandPairs;
					FSharpList<Tuple<string, string>> obj2 = obj.commandPairs;
					if (((IStructuralEquatable)fSharpList).Equals(obj2, comp)) {
						return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, waitedAtValue, obj.waitedAtValue);
					}
					return false;
				}
				return false;
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// Anything that is not a CommandStep, including null, gives false.
	/// </summary>
	public bool Equals(object obj, IEqualityComparer comp) {
		CommandStep commandStep = obj as CommandStep;
		if (commandStep != null) {
			return Equals(commandStep, comp);
		}
		return false;
	}

	/// <summary>
	/// Uses F# structural equality field by field, returning false at the first differing field.
	/// </summary>
	public bool Equals(CommandStep obj) {
		if (this != null) {
			if (obj != null) {
				if (string.Equals(macroText, obj.macroText)) {
					if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(commandPairs, obj.commandPairs)) {
						return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(waitedAtValue, obj.waitedAtValue);
					}
					return false;
				}
				return false;
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// Objects that are not CommandStep, and null, are unequal.
	/// </summary>
	public sealed override bool Equals(object obj) {
		CommandStep commandStep = obj as CommandStep;
		if (commandStep != null) {
			return Equals(commandStep);
		}
		return false;
	}
}
/// <summary>
/// The result record: steps taken, names not run, id arrays for created, changed and deleted items,
/// per-group counts and an optional selection, all with value semantics.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class CommandReport : IEquatable<CommandReport>, IStructuralEquatable, IComparable<CommandReport>, IComparable, IStructuralComparable {
	/// <summary>
	/// Its ordering and equality defer to CommandStep's, one step at a time.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal FSharpList<CommandStep> stepList;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal FSharpList<string> notRunList;

	/// <summary>
	/// Arrays are held by reference, and equality, hashing and comparison read their contents on
	/// every call. Changing an array after construction therefore changes how the report compares
	/// and hashes.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal string[] createdIds;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal string[] changedIds;

	/// <summary>
	/// Pairs of a string and an int, compared as a list of tuples, so order counts.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal FSharpList<Tuple<string, int>> changedGroupCounts;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal string[] deletedIds;

	/// <summary>
	/// None is unequal to Some of an empty array.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal FSharpOption<string[]> selectedIds;

	[CompilationMapping(SourceConstructFlags.Field, 0)]
	public FSharpList<CommandStep> steps {
		[DebuggerNonUserCode]
		get {
			return stepList;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 1)]
	public FSharpList<string> notRun {
		[DebuggerNonUserCode]
		get {
			return notRunList;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 2)]
	public string[] created {
		[DebuggerNonUserCode]
		get {
			return createdIds;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 3)]
	public string[] changed {
		[DebuggerNonUserCode]
		get {
			return changedIds;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 4)]
	public FSharpList<Tuple<string, int>> changedGroups {
		[DebuggerNonUserCode]
		get {
			return changedGroupCounts;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 5)]
	public string[] deleted {
		[DebuggerNonUserCode]
		get {
			return deletedIds;
		}
	}

	[CompilationMapping(SourceConstructFlags.Field, 6)]
	public FSharpOption<string[]> selected {
		[DebuggerNonUserCode]
		get {
			return selectedIds;
		}
	}

	/// <summary>
	/// Stores all seven references as given, without copying the arrays.
	/// </summary>
	[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CommandReport))]
	public CommandReport(FSharpList<CommandStep> steps, FSharpList<string> notRun, string[] created, string[] changed, FSharpList<Tuple<string, int>> changedGroups, string[] deleted, FSharpOption<string[]> selected) {
		stepList = steps;
		notRunList = notRun;
		createdIds = created;
		changedIds = changed;
		changedGroupCounts = changedGroups;
		deletedIds = deleted;
		selectedIds = selected;
	}

	public override string ToString() {
		return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CommandReport, string>, Unit, string, string, CommandReport>("%+A")).Invoke(this);
	}

	/// <summary>
	/// Compares steps first, then notRun. Only if both tie does it pack the other five fields into
	/// a tuple on each side and compare them structurally with F#'s generic comparer, so arrays
	/// compare by content. In that case each call allocates two tuples.
	/// </summary>
	public int CompareTo(CommandReport obj) {
		if (this != null) {
			if (obj != null) {
				int num;
				FSharpList<CommandStep> fSharpList = stepList;
				FSharpList<CommandStep> obj2 = obj.stepList;
				num = ((IComparable<FSharpList<CommandStep>>)fSharpList).CompareTo(obj2);
				if (num < 0) {
					return num;
				}
				if (num > 0) {
					return num;
				}
				int num2;
				FSharpList<string> fSharpList2 = notRunList;
				FSharpList<string> obj3 = obj.notRunList;
				num2 = ((IComparable<FSharpList<string>>)fSharpList2).CompareTo(obj3);
				if (num2 < 0) {
					return num2;
				}
				if (num2 > 0) {
					return num2;
				}
				return ((IStructuralComparable)new Tuple<string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(createdIds, changedIds, changedGroupCounts, deletedIds, selectedIds)).CompareTo((object)new Tuple<string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(obj.createdIds, obj.changedIds, obj.changedGroupCounts, obj.deletedIds, obj.selectedIds), (IComparer)LanguagePrimitives.GenericComparer);
			}
			return 1;
		}
		if (obj != null) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// The cast throws InvalidCastException for an argument that is not a CommandReport; null
	/// yields 1.
	/// </summary>
	public int CompareTo(object obj) {
		return CompareTo((CommandReport)obj);
	}

	/// <summary>
	/// Same order as CompareTo(CommandReport), but the caller's comparer reaches both lists and
	/// every field in the five-field tuple.
	/// </summary>
	public int CompareTo(object obj, IComparer comp) {
		CommandReport commandReport = (CommandReport)obj;
		if (this != null) {
			if ((CommandReport)obj != null) {
				int num;
				FSharpList<CommandStep> fSharpList = stepList;
				FSharpList<CommandStep> obj2 = commandReport.stepList;
				num = ((IStructuralComparable)fSharpList).CompareTo(obj2, comp);
				if (num < 0) {
					return num;
				}
				if (num > 0) {
					return num;
				}
				int num2;
				FSharpList<string> fSharpList2 = notRunList;
				FSharpList<string> obj3 = commandReport.notRunList;
				num2 = ((IStructuralComparable)fSharpList2).CompareTo(obj3, comp);
				if (num2 < 0) {
					return num2;
				}
				if (num2 > 0) {
					return num2;
				}
				return ((IStructuralComparable)new Tuple<string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(createdIds, changedIds, changedGroupCounts, deletedIds, selectedIds)).CompareTo((object)new Tuple<string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(commandReport.createdIds, commandReport.changedIds, commandReport.changedGroupCounts, commandReport.deletedIds, commandReport.selectedIds), comp);
			}
			return 1;
		}
		if ((CommandReport)obj != null) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Hashes a seven-tuple of all fields structurally through comp. Two reports whose arrays hold
	/// the same contents therefore hash alike even when the array instances differ.
	/// </summary>
	public int GetHashCode(IEqualityComparer comp) {
		if (this != null) {
			return ((IStructuralEquatable)new Tuple<FSharpList<CommandStep>, FSharpList<string>, string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(stepList, notRunList, createdIds, changedIds, changedGroupCounts, deletedIds, selectedIds)).GetHashCode(comp);
		}
		return 0;
	}

	/// <summary>
	/// Uses the generic equality comparer so hashes stay consistent with Equals(CommandReport).
	/// </summary>
	public sealed override int GetHashCode() {
		return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
	}

	/// <summary>
	/// Builds a seven-field tuple on each side and compares the two structurally with comp.
	/// </summary>
	public bool Equals(CommandReport obj, IEqualityComparer comp) {
		if (this != null) {
			if (obj != null) {
				return ((IStructuralEquatable)new Tuple<FSharpList<CommandStep>, FSharpList<string>, string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(stepList, notRunList, createdIds, changedIds, changedGroupCounts, deletedIds, selectedIds)).Equals((object)new Tuple<FSharpList<CommandStep>, FSharpList<string>, string[], string[], FSharpList<Tuple<string, int>>, string[], FSharpOption<string[]>>(obj.stepList, obj.notRunList, obj.createdIds, obj.changedIds, obj.changedGroupCounts, obj.deletedIds, obj.selectedIds), comp);
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// Anything that is not a CommandReport, including null, gives false.
	/// </summary>
	public bool Equals(object obj, IEqualityComparer comp) {
		CommandReport commandReport = obj as CommandReport;
		if (commandReport != null) {
			return Equals(commandReport, comp);
		}
		return false;
	}

	/// <summary>
	/// Checks fields in declaration order with F# structural equality, stopping at the first
	/// mismatch. Arrays compare by length and elements, not by reference.
	/// </summary>
	public bool Equals(CommandReport obj) {
		if (this != null) {
			if (obj != null) {
				if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(stepList, obj.stepList)) {
					if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(notRunList, obj.notRunList)) {
						if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(createdIds, obj.createdIds)) {
							if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(changedIds, obj.changedIds)) {
								if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(changedGroupCounts, obj.changedGroupCounts)) {
									if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(deletedIds, obj.deletedIds)) {
										return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(selectedIds, obj.selectedIds);
									}
									return false;
								}
								return false;
							}
							return false;
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// Objects that are not CommandReport, and null, are unequal.
	/// </summary>
	public sealed override bool Equals(object obj) {
		CommandReport commandReport = obj as CommandReport;
		if (commandReport != null) {
			return Equals(commandReport);
		}
		return false;
	}
}
