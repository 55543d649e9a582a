/*
 * Defines FileItem, an immutable F# record holding a file's name, size, MIME type and path. The
 * constructor stores its arguments in readonly fields, and getter properties expose them. Value
 * equality, hashing and ordering are written inline over all four fields. Ordering goes by name,
 * then size, then MIME type, then path, and the hash folds the same fields in reverse order.
 */
namespace Caddis
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Collections;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Two FileItem instances are equal only when name, size, MIME type and path all match. Two
    /// entries that share a name but differ in path are therefore distinct.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class FileItem : IEquatable<FileItem>, IStructuralEquatable, IComparable<FileItem>, IComparable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string itemName;

      /// <summary>
      /// A 64-bit size. It is compared with sign tests rather than subtraction, so large values
      /// cannot overflow an int result.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly long itemSize;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string itemMime;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string itemPath;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string name {
        [DebuggerNonUserCode]
        get { return this.itemName; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public long size {
        [DebuggerNonUserCode]
        get { return this.itemSize; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string mime {
        [DebuggerNonUserCode]
        get { return this.itemMime; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public string path {
        [DebuggerNonUserCode]
        get { return this.itemPath; }
      }

      /// <summary>
      /// Keeps this type's fields and properties when the assembly is trimmed, so reflection-based
      /// "%+A" printing still finds them.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Caddis.FileItem))]
      public FileItem(string name, long size, string mime, string path) {
        // No validation is done: a negative size or null strings are stored as given.
        this.itemName = name;
        this.itemSize = size;
        this.itemMime = mime;
        this.itemPath = path;
      }

      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Caddis.FileItem,string>>(new PrintfFormat<FSharpFunc<global::Caddis.FileItem,string>,Unit,string,string,global::Caddis.FileItem>("%+A")).Invoke(this);
      }

      /// <summary>
      /// A null instance sorts first. Otherwise fields are compared in declaration order until one
      /// differs. For example, ("a.txt", 10) against ("a.txt", 20) ties on name and is decided by
      /// size, giving -1.
      /// </summary>
      public int CompareTo(global::Caddis.FileItem obj) {
        if (this != null) {
          if (obj != null) {
            int num;
            string strA = this.itemName;
            string strB = obj.itemName;
            num = string.CompareOrdinal(strA, strB);
            int num2;
            if (num < 0) {
              num2 = num;
            } else {
              if (num > 0) {
                num2 = num;
              } else {
                long num3 = this.itemSize;
                long num4 = obj.itemSize;
                // Yields exactly -1, 0 or 1. For example, 10 against 2000000000000 gives 0 - 1 =
                // -1, where a subtraction narrowed to int could give the wrong sign.
                num = ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
                if (num < 0) {
                  num2 = num;
                } else {
                  if (num > 0) {
                    num2 = num;
                  } else {
                    string strA2 = this.itemMime;
                    string strB2 = obj.itemMime;
                    num = string.CompareOrdinal(strA2, strB2);
                    if (num < 0) {
                      num2 = num;
                    } else {
                      if (num > 0) {
                        num2 = num;
                      } else {
                        string strA3 = this.itemPath;
                        string strB3 = obj.itemPath;
                        // Path breaks the final tie, and its raw CompareOrdinal value is returned.
                        num2 = string.CompareOrdinal(strA3, strB3);
                      }
                    }
                  }
                }
              }
            }
            return num2;
          } else {
            return 1;
          }
        } else {
          if (obj != null) {
            return -1;
          } else {
            return 0;
          }
        }
      }
      /// <summary>
      /// Throws InvalidCastException when obj is not a FileItem. A null argument yields 1.
      /// </summary>
      public int CompareTo(object obj) {
        return this.CompareTo((global::Caddis.FileItem)obj);
      }
      /// <summary>
      /// comp goes unused because every field is a string or a long, compared directly. This
      /// overload therefore orders items the same way as the typed one.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        global::Caddis.FileItem a = (global::Caddis.FileItem)obj;
        global::Caddis.FileItem b = this;
        if (b != null) {
          if ((global::Caddis.FileItem)obj != null) {
            int num;
            string strA = this.itemName;
            string strB = a.itemName;
            num = string.CompareOrdinal(strA, strB);
            int num2;
            if (num < 0) {
              num2 = num;
            } else {
              if (num > 0) {
                num2 = num;
              } else {
                long num3 = this.itemSize;
                long num4 = a.itemSize;
                num = ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
                if (num < 0) {
                  num2 = num;
                } else {
                  if (num > 0) {
                    num2 = num;
                  } else {
                    string strA2 = this.itemMime;
                    string strB2 = a.itemMime;
                    num = string.CompareOrdinal(strA2, strB2);
                    if (num < 0) {
                      num2 = num;
                    } else {
                      if (num > 0) {
                        num2 = num;
                      } else {
                        string strA3 = this.itemPath;
                        string strB3 = a.itemPath;
                        num2 = string.CompareOrdinal(strA3, strB3);
                      }
                    }
                  }
                }
              }
            }
            return num2;
          } else {
            return 1;
          }
        } else {
          if ((global::Caddis.FileItem)obj != null) {
            return -1;
          } else {
            return 0;
          }
        }
      }
      /// <summary>
      /// The hash starts at 0 and folds path, MIME type, size and name. Each step adds the field
      /// hash and two shifts of the running value to a fixed constant. Null strings add 0, and
      /// overflow wraps.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int num = 0;
          num = -1640531527 + ((this.itemPath?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.itemMime?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (this.itemSize.GetHashCode() + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((this.itemName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
          return num;
        } else {
          return 0;
        }
      }
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// comp is ignored. The equality test is the same as in the comparer-free overload, so both
      /// give identical answers.
      /// </summary>
      public bool Equals(global::Caddis.FileItem obj, IEqualityComparer comp) {
        bool result;
        if (this != null) {
          if (obj != null) {
            result = string.Equals(this.itemName, obj.itemName) && (this.itemSize == obj.itemSize && (string.Equals(this.itemMime, obj.itemMime) && string.Equals(this.itemPath, obj.itemPath)));
          } else {
            result = false;
          }
        } else {
          result = ((global::Caddis.FileItem)null == obj);
        }
        return result;
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        global::Caddis.FileItem a = obj as global::Caddis.FileItem;
        global::Caddis.FileItem b = this;
        return a == null ? false : b.Equals(a, comp);
      }
      public bool Equals(global::Caddis.FileItem obj) {
        bool result;
        if (this != null) {
          if (obj != null) {
            result = string.Equals(this.itemName, obj.itemName) && (this.itemSize == obj.itemSize && (string.Equals(this.itemMime, obj.itemMime) && string.Equals(this.itemPath, obj.itemPath)));
          } else {
            result = false;
          }
        } else {
          result = ((global::Caddis.FileItem)null == obj);
        }
        return result;
      }
      /// <summary>
      /// Returns false when obj is null or not a FileItem.
      /// </summary>
      public sealed override bool Equals(object obj) {
        global::Caddis.FileItem a = obj as global::Caddis.FileItem;
        return a == null ? false : this.Equals(a);
      }
    }
}
