/*
 * Converts character-creation data to and from a ParseObject of class "CharaCreateData", storing
 * the part settings as the string from CharaCreatePartsParam.ToStringBinary. ToParseObject stamps
 * the current META_VERSION before writing. FromParseObject reads only the keys that are present,
 * so a missing key leaves that property at its earlier value.
 */
using System;
using Parse;

using UnityEngine;

namespace app
{
    // パースに送るキャラクリ情報
    public class CharaCreateDataParam
    {
        // バージョン関係なしに変更した場合は、この定数へ変更後の値を入れる
        const int META_VERSION = 1;

        public string ParseId { get; set; }
        public string FriendId { get; set; }
        public int Version { get; set; }
        public int Index { get; set; }

        // パーツの情報
        public CharaCreatePartsParam Param { get; set; }

        /// <summary>
        /// A new instance starts with empty part settings and the current version, ready to be
        /// filled and sent.
        /// </summary>
        public CharaCreateDataParam()
        {
            Param = new CharaCreatePartsParam();
            Version = NowVersion();
        }

        /// <summary>
        /// Param is created inside FromParseObject, so this constructor never leaves it null.
        /// </summary>
        public CharaCreateDataParam(ParseObject parseobj)
        {
            FromParseObject(parseobj);
        }

        public static int NowVersion()
        {
            return META_VERSION;
        }

        #region パース
        public static string GetParseClassName()
        {
            return "CharaCreateData";
        }

        public ParseObject ToParseObject()
        {
            ParseObject parseobj = new ParseObject(GetParseClassName());

            return ToParseObject(parseobj);
        }

        /// <summary>
        /// Fills a caller-supplied ParseObject, so an already fetched row can be updated instead of
        /// creating a new one. Param must be non-null here.
        /// </summary>
        public ParseObject ToParseObject(ParseObject parseobj)
        {
            Version = NowVersion();

            parseobj["ParseId"] = ParseId;
            parseobj["Version"] = Version;
            parseobj["FriendId"] = FriendId;
            parseobj["Index"] = Index;
            parseobj["Param"] = Param.ToStringBinary();

            return parseobj;
        }

        public void FromParseObject(ParseObject parseobj)
        {
            if (parseobj.ContainsKey("ParseId"))
            {
                ParseId = parseobj.Get<string>("ParseId");
            }
            if (parseobj.ContainsKey("FriendId"))
            {
                FriendId = parseobj.Get<string>("FriendId");
            }
            if (parseobj.ContainsKey("Version"))
            {
                Version = parseobj.Get<int>("Version");
            }
            if (parseobj.ContainsKey("Index"))
            {
                Index = parseobj.Get<int>("Index");
            }

            // Param is always replaced, so an object without a "Param" key yields default part
            // settings rather than keeping the previous ones.
            Param = new CharaCreatePartsParam();
            if (parseobj.ContainsKey("Param"))
            {
                Param.LoadStringBinary(parseobj.Get<string>("Param"));
            }

            Version = NowVersion();
        }
        #endregion パース
    }
}
