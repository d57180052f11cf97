/*
 * Defines the diamond packs sold in the store and the lookups between store product ids and
 * in-game item ids. Each pack is built once during static initialization by
 * MakeVirtualCurrencyPack. That method derives both ids from the currency name and the amount,
 * records the pack's bonus and label in two shared dictionaries keyed by item id, and round-trips
 * the values through LitJson into a CurrencyPack. CurrencypackDiamonds fixes the pack order that
 * the lookups and the product id array use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;
using UnityEngine;

namespace app
{
    public class GameStoreAssets
    {
        public enum CurrencyKind
        {
            Diamond,
        }

        public class CurrencyPack
        {
            public string productId;
            public string itemId;
            public int num;
            public double price;
            public int bonus;
            /// <summary>
            /// Copied from the uint passed to MakeVirtualCurrencyPack; the same value is also
            /// stored in CurrencypackPriceLabels under the item id.
            /// </summary>
            public uint label;
            public string currency_code;
        }

        private const string CURRENCY_DIAMOND = "diamond";
        /// <summary>
        /// These two dictionaries are filled as a side effect of MakeVirtualCurrencyPack. They are
        /// declared before the pack fields because static initializers run in text order, so both
        /// exist by the time the packs below write into them.
        /// </summary>
        public static Dictionary<string, int> CurrencypackBonus = new Dictionary<string, int>();
        public static Dictionary<string, uint> CurrencypackPriceLabels = new Dictionary<string, uint>();

        public static CurrencyPack CurrencypackDiamond10 = MakeVirtualCurrencyPack(CURRENCY_DIAMOND, 10, 120.0, 1403421219);

        /// <summary>
        /// num is 55, so this pack's item id is "diamond_pack_55" and its product id ends in
        /// "diamond_x55"; the bonus of 5 is recorded separately from num.
        /// </summary>
        public static CurrencyPack CurrencypackDiamond50 = MakeVirtualCurrencyPack(CURRENCY_DIAMOND, 55, 600.0, 2933247361, 5);

        public static CurrencyPack CurrencypackDiamond100 = MakeVirtualCurrencyPack(CURRENCY_DIAMOND, 120, 1200.0, 1900109492, 20);

        public static CurrencyPack CurrencypackDiamond300 = MakeVirtualCurrencyPack(CURRENCY_DIAMOND, 330, 3000.0, 3644122262, 80);

        public static CurrencyPack CurrencypackDiamond500 = MakeVirtualCurrencyPack(CURRENCY_DIAMOND, 750, 6000.0, 3443383515, 250);

        public static List<CurrencyPack> CurrencypackDiamonds = new List<CurrencyPack>()
        {
            CurrencypackDiamond10,
            CurrencypackDiamond50,
            CurrencypackDiamond100,
            CurrencypackDiamond300,
            CurrencypackDiamond500,
        };

        private static string ToTopUpper(string str)
        {
            // Throws on an empty string, since First needs at least one character.
            return str.First().ToString().ToUpper() + str.Substring(1);
        }

        private static string MakeCurrencyPackItemId(string currency, int num)
        {
            return currency + "_pack_" + num;
        }

        private static string MakeCurrencyPackProductId(string currency, int num)
        {
            return "jp.co.torlatia.golondia." + currency + "_x" + num;
        }

        private static CurrencyPack MakeVirtualCurrencyPack(string currency, int num, double price, uint label, int bonus = 0)
        {
            var json = new JsonData();

            var itemId = MakeCurrencyPackItemId(currency, num);
            var productId = MakeCurrencyPackProductId(currency, num);
            CurrencypackBonus[itemId] = bonus;
            CurrencypackPriceLabels[itemId] = label;
            json["productId"] = productId;
            json["itemId"] = itemId;
            json["num"] = num;
            json["price"] = price;
            json["bonus"] = bonus;
            // JsonData is given a long here; a long holds every uint value, so the label survives
            // the round trip unchanged.
            json["label"] = (long)label;
            json["currency_code"] = "jpy";

            // Serializing and mapping back turns the JsonData into a typed CurrencyPack whose
            // fields match the keys set above.
            return LitJson.JsonMapper.ToObject<CurrencyPack>(LitJson.JsonMapper.ToJson(json));
        }

        public static CurrencyPack GetCurrencyPackFromProductId(string product_id)
        {
            Util.Log("GetCurrencyPackFromProductId=" + product_id);
            // Only the first match is returned, and the result is null when no pack has the id, so
            // callers must check for null.
            var l = CurrencypackDiamonds.FindAll((cp) => cp.productId == product_id);
            if (l.Count > 0)
            {
                Util.Log("GetCurrencyPackFromProductId=" + product_id + " -> " + l[0].itemId);
                return l[0];
            }
            else
            {
                Util.Log("GetCurrencyPackFromProductId=Not Found!!!");
            }
            return null;
        }

        public static CurrencyPack GetCurrencyPackFromItemId(string item_id)
        {
            var l = CurrencypackDiamonds.FindAll((cp) => cp.itemId == item_id);
            if (l.Count > 0)
            {
                return l[0];
            }

            return null;
        }

        public static string[] GetCurrencyPackProductIds()
        {
            // The array follows the order of CurrencypackDiamonds, which runs from the smallest
            // pack to the largest.
            var array = new string[CurrencypackDiamonds.Count];
            for (int i = 0;i < CurrencypackDiamonds.Count;++i)
            {
                array[i] = CurrencypackDiamonds[i].productId;
            }
            return array;
        }

    }
}
