/*
 * Holds one HTTP request as six values (method, path, query parameters, headers, body and base
 * URL), set by the constructor and read through get-only properties. Equality checks all six
 * fields in declaration order, comparing the strings with string.Equals and the two
 * NameValueCollections through FSharp.Core generic equality. The comparer-taking overloads pass
 * the caller's comparer down, while the plain overloads use GenericEqualityERIntrinsic and
 * GenericEqualityComparer. Hashing is done by Caddis.RequestHashing.ComputeRequestHash.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Caddis.Http
{
	[Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	public sealed class Request : IEquatable<Request>, IStructuralEquatable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string httpMethod;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string urlPath;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal NameValueCollection queryParameters;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal NameValueCollection headerCollection;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string bodyText;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string baseAddress;

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public string method { [DebuggerNonUserCode] get => httpMethod; }

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public string path { [DebuggerNonUserCode] get => urlPath; }

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public NameValueCollection query { [DebuggerNonUserCode] get => queryParameters; }

		[CompilationMapping(SourceConstructFlags.Field, 3)]
		public NameValueCollection headers { [DebuggerNonUserCode] get => headerCollection; }

		[CompilationMapping(SourceConstructFlags.Field, 4)]
		public string body { [DebuggerNonUserCode] get => bodyText; }

		[CompilationMapping(SourceConstructFlags.Field, 5)]
		public string baseUrl { [DebuggerNonUserCode] get => baseAddress; }

		/// <summary>
		/// Keeps all public and non-public fields and properties of Request when the app is
		/// trimmed, because the %+A formatting in ToString reads them by reflection.
		/// </summary>
		[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields|DynamicallyAccessedMemberTypes.NonPublicFields|DynamicallyAccessedMemberTypes.PublicProperties|DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Request))]
		public Request(string method, string path, NameValueCollection query, NameValueCollection headers, string body, string baseUrl)
		{
			// Arguments are stored as given with no null checks, so a null query, headers or body
			// stays null and is compared as null by Equals.
			httpMethod = method;
			urlPath = path;
			queryParameters = query;
			headerCollection = headers;
			bodyText = body;
			baseAddress = baseUrl;
		}

		public override string ToString()
		{
			// %+A prints the record with its field names and values, so the output changes
			// whenever a field is added or renamed.
			return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Request, string>, Unit, string, string, Request>("%+A")).Invoke(this);
		}

		public int GetHashCode(IEqualityComparer comp)
		{
			// Hands the caller's comparer to ComputeRequestHash, with null as its third argument.
			if (this != null)
				return Caddis.RequestHashing.ComputeRequestHash(comp, this, null);
			else return 0;
		}

		public sealed override int GetHashCode()
		{
			// Uses GenericEqualityComparer, the same default that Equals(Request) relies on.
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(Request obj, IEqualityComparer comp)
		{
			// Checks run from method to baseUrl and stop at the first mismatch, which returns
			// false. Strings compare ordinally and case-sensitively, so "GET" and "get" differ.
			// Only the two collections use comp.
			if (this != null)
				if (obj != null)
					if (string.Equals(httpMethod, obj.httpMethod))
						if (string.Equals(urlPath, obj.urlPath))
							if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, queryParameters, obj.queryParameters))
								if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, headerCollection, obj.headerCollection))
									if (string.Equals(bodyText, obj.bodyText))
										return string.Equals(baseAddress, obj.baseAddress);
									else return false;
								else return false;
							else return false;
						else return false;
					else return false;
				else return false;
			else return obj == null;
		}

		public bool Equals(object obj, IEqualityComparer comp)
		{
			// A null or non-Request argument returns false instead of throwing.
			Request right = obj as Request;
			if (right != null)
				return Equals(right, comp);
			else return false;
		}

		public bool Equals(Request obj)
		{
			// Same field order as the comparer overload, but the collections are compared with
			// FSharp.Core's equivalence-relation equality instead of a supplied comparer.
			if (this != null)
				if (obj != null)
					if (string.Equals(httpMethod, obj.httpMethod))
						if (string.Equals(urlPath, obj.urlPath))
							if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(queryParameters, obj.queryParameters))
								if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(headerCollection, obj.headerCollection))
									if (string.Equals(bodyText, obj.bodyText))
										return string.Equals(baseAddress, obj.baseAddress);
									else return false;
								else return false;
							else return false;
						else return false;
					else return false;
				else return false;
			else return obj == null;
		}

		public sealed override bool Equals(object obj)
		{
			// Like the comparer overload, a null or foreign object returns false.
			Request right = obj as Request;
			if (right != null)
				return Equals(right);
			else return false;
		}
	}
}
