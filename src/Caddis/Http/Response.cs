/*
 * Models an HTTP reply as a closed set of four cases: a JSON body with a status code, a file path
 * with a MIME type, a bare status code, and a wrapper that attaches a list of name/value header
 * pairs to another reply. Callers build values through the static New* factories, then read the
 * case through Tag or the Is* properties before casting to the nested class to reach its fields.
 * Equality and hashing are structural: two replies match when they share a tag and their fields
 * match, and WithHeaders recurses into the reply it wraps.
 */
using System;
using System.Collections;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Caddis.Http
{
    public abstract class Response : IEquatable<Response>, IStructuralEquatable
    {
        /// <summary>
        /// Case number set by each nested class's constructor: 0 for JSON, 1 for file, 2 for empty,
        /// 3 for headers. The Is* properties and the first check in both typed Equals overloads
        /// read it.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// Internal, so code outside this assembly cannot derive new cases.
        /// </summary>
        internal Response(int tag)
        {
            _tag = tag;
        }

        public static Response NewJsonResponse(int _status, JsonNode _body)
        {
            return new JsonResponse(_status, _body);
        }

        public bool IsJsonResponse => Tag == 0;

        public static Response NewFileResponse(string _path, string _mime)
        {
            return new FileResponse(_path, _mime);
        }

        public bool IsFileResponse => Tag == 1;

        public static Response NewEmptyResponse(int _status)
        {
            return new EmptyResponse(_status);
        }

        public bool IsEmptyResponse => Tag == 2;

        /// <summary>
        /// Wrapping can nest, so one reply may carry several header layers, each with its own list.
        /// </summary>
        public static Response NewWithHeaders(Response item1, FSharpList<Tuple<string, string>> _headers)
        {
            return new WithHeaders(item1, _headers);
        }

        public bool IsWithHeaders => Tag == 3;

        public int Tag => _tag;

        public override string ToString()
        {
            // Renders through the F# %+A structured printer, which shows the case name and its
            // fields.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Response, string>>(
                new PrintfFormat<FSharpFunc<Response, string>, Unit, string, string, Response>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds one field hash into the running value by adding it to the hash shifted left six
        /// and right two, plus a fixed constant. For example, EmptyResponse with status 200 starts
        /// at tag 2 and yields -1640531527 + (200 + 128 + 0) = -1640531199.
        /// </summary>
        private static int Combine(int hash, int value)
        {
            return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Each case seeds the hash with its tag, so equal fields in different cases usually
            // hash apart, then folds its fields in reverse declaration order.
            switch (this)
            {
                case JsonResponse json:
                {
                    int hash = 0;
                    hash = Combine(hash, LanguagePrimitives.GenericHashWithComparer(comp, json._body));
                    hash = Combine(hash, json._status);
                    return hash;
                }
                case FileResponse file:
                {
                    int hash = 1;
                    // Strings use their own GetHashCode rather than comp, and a null field
                    // contributes 0.
                    hash = Combine(hash, file._mime?.GetHashCode() ?? 0);
                    hash = Combine(hash, file._path?.GetHashCode() ?? 0);
                    return hash;
                }
                case EmptyResponse empty:
                {
                    int hash = 2;
                    hash = Combine(hash, empty._status);
                    return hash;
                }
                case WithHeaders withHeaders:
                {
                    int hash = 3;
                    // Recurses into the wrapped reply, so the cost grows with the nesting depth.
                    hash = Combine(hash, withHeaders._headers.GetHashCode(comp));
                    hash = Combine(hash, withHeaders.item1.GetHashCode(comp));
                    return hash;
                }
                default:
                    return 0;
            }
        }

        public sealed override int GetHashCode()
        {
            // Delegates to the comparer overload with F# generic equality, so both hashing paths
            // agree.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(Response obj, IEqualityComparer comp)
        {
            // Differing tags mean different cases, so the switch below only sees pairs of the same
            // class.
            if (obj == null || _tag != obj._tag)
                return false;

            switch ((this, obj))
            {
                case (JsonResponse self, JsonResponse other):
                    return self._status == other._status
                        && LanguagePrimitives.GenericEqualityWithComparer(comp, self._body, other._body);
                case (FileResponse self, FileResponse other):
                    return string.Equals(self._path, other._path)
                        && string.Equals(self._mime, other._mime);
                case (EmptyResponse self, EmptyResponse other):
                    return self._status == other._status;
                case (WithHeaders self, WithHeaders other):
                    return self.item1.Equals(other.item1, comp)
                        && self._headers.Equals((object)other._headers, comp);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only another Response can match; any other object, and null, compares unequal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is Response response && Equals(response, comp);
        }

        /// <summary>
        /// Mirrors the comparer overload, but uses F# generic equality for the body and header list
        /// instead of a supplied comparer.
        /// </summary>
        public bool Equals(Response obj)
        {
            if (obj == null || _tag != obj._tag)
                return false;

            switch ((this, obj))
            {
                case (JsonResponse self, JsonResponse other):
                    return self._status == other._status
                        && LanguagePrimitives.GenericEqualityER(self._body, other._body);
                case (FileResponse self, FileResponse other):
                    return string.Equals(self._path, other._path)
                        && string.Equals(self._mime, other._mime);
                case (EmptyResponse self, EmptyResponse other):
                    return self._status == other._status;
                case (WithHeaders self, WithHeaders other):
                    return self.item1.Equals(other.item1)
                        && LanguagePrimitives.GenericEqualityER(self._headers, other._headers);
                default:
                    return false;
            }
        }

        public sealed override bool Equals(object obj)
        {
            return obj is Response response && Equals(response);
        }

        /// <summary>
        /// Tag 0 case: a status code paired with a JSON document body.
        /// </summary>
        public class JsonResponse : Response
        {
            internal readonly int _status;
            internal readonly JsonNode _body;

            internal JsonResponse(int _status, JsonNode _body) : base(0)
            {
                this._status = _status;
                this._body = _body;
            }

            public int status => _status;

            public JsonNode body => _body;
        }

        /// <summary>
        /// Tag 1 case: a file path and its MIME type, with no status field.
        /// </summary>
        public class FileResponse : Response
        {
            internal readonly string _path;
            internal readonly string _mime;

            internal FileResponse(string _path, string _mime) : base(1)
            {
                this._path = _path;
                this._mime = _mime;
            }

            public string path => _path;

            public string mime => _mime;
        }

        /// <summary>
        /// Tag 2 case: a status code with no body.
        /// </summary>
        public class EmptyResponse : Response
        {
            internal readonly int _status;

            internal EmptyResponse(int _status) : base(2)
            {
                this._status = _status;
            }

            public int status => _status;
        }

        public class WithHeaders : Response
        {
            /// <summary>
            /// The reply these headers decorate, compared and hashed recursively.
            /// </summary>
            internal readonly Response item1;
            /// <summary>
            /// Header name/value pairs, kept in list order, which matters for equality.
            /// </summary>
            internal readonly FSharpList<Tuple<string, string>> _headers;

            internal WithHeaders(Response item1, FSharpList<Tuple<string, string>> _headers) : base(3)
            {
                this.item1 = item1;
                this._headers = _headers;
            }

            public Response Item1 => item1;

            public FSharpList<Tuple<string, string>> headers => _headers;
        }
    }
}
