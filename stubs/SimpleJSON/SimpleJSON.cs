// Stand-in of the SimpleJSON script: the nodes wrap the tokens that Newtonsoft.Json parses.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            // DateParseHandling.None : les dates restent des chaînes
            JsonTextReader lReader = new JsonTextReader(new StringReader(aJSON));
            lReader.DateParseHandling = DateParseHandling.None;
            return JSONNode.Wrap(JToken.ReadFrom(lReader));
        }
    }

    public class JSONNode
    {
        protected JToken mToken;

        internal static JSONNode Wrap(JToken pToken)
        {
            JSONNode lNode;
            if (pToken is JObject lObj)
            {
                JSONObject lO = new JSONObject();
                foreach (JProperty lProp in lObj.Properties())
                {
                    lO.mItems[lProp.Name] = Wrap(lProp.Value);
                }
                lNode = lO;
            }
            else if (pToken is JArray lArr)
            {
                JSONArray lA = new JSONArray();
                foreach (JToken lItem in lArr)
                {
                    lA.mItems.Add(Wrap(lItem));
                }
                lNode = lA;
            }
            else
            {
                lNode = new JSONNode();
            }
            lNode.mToken = pToken;
            return lNode;
        }

        // null (C#) pour une clé ou un index absent
        public virtual JSONNode this[string aKey] => null;
        public virtual JSONNode this[int aIndex] => null;
        public virtual int Count => 0;
        public virtual IEnumerable<string> Keys => new string[0];

        // Feuille : la chaîne, le nombre en texte invariant, "true"/"false", null pour un null JSON
        public virtual string Value
        {
            get
            {
                JValue lVal = mToken as JValue;
                if (lVal == null)
                {
                    return "";
                }
                switch (lVal.Type)
                {
                    case JTokenType.Null:
                        // A JSON null gives a C# null string here, while SimpleJSON's JSONNull
                        // gives "null". Also, because == compares references in this stub, a JSON
                        // null leaf is not == null, unlike SimpleJSON, which treats JSONNull as
                        // equal to null.
                        return null;
                    case JTokenType.Boolean:
                        return (bool)lVal.Value ? "true" : "false";
                    default:
                        return lVal.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public double AsDouble
        {
            get
            {
                double lV;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lV) ? lV : 0.0;
            }
        }

        public float AsFloat => (float)AsDouble;
        public int AsInt => (int)AsDouble;

        public bool AsBool
        {
            get
            {
                bool lV;
                return bool.TryParse(Value, out lV) ? lV : AsDouble != 0.0;
            }
        }

        public JSONArray AsArray => this as JSONArray;
        public JSONObject AsObject => this as JSONObject;

        public override string ToString()
        {
            return mToken == null ? "" : mToken.ToString(Formatting.None);
        }

        public static implicit operator string(JSONNode d)
        {
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        // `if (!node)` : vrai quand le noeud est null (C#)
        public static implicit operator bool(JSONNode d)
        {
            return !ReferenceEquals(d, null);
        }

        // Comparaison par référence (sinon `node == null` passerait par la conversion en string)
        public static bool operator ==(JSONNode a, object b)
        {
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !ReferenceEquals(a, b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class JSONObject : JSONNode
    {
        internal Dictionary<string, JSONNode> mItems = new Dictionary<string, JSONNode>();

        /// <summary>
        /// A missing key gives a real C# null in this stub. SimpleJSON instead returns a
        /// lazy-creator node that compares equal to null and adds the key when it is assigned to.
        /// </summary>
        public override JSONNode this[string aKey] => mItems.TryGetValue(aKey, out JSONNode lNode) ? lNode : null;
        public override int Count => mItems.Count;
        public override IEnumerable<string> Keys => mItems.Keys;
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal List<JSONNode> mItems = new List<JSONNode>();

        /// <summary>
        /// An index out of range gives C# null here, where SimpleJSON returns a lazy-creator node.
        /// </summary>
        public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < mItems.Count ? mItems[aIndex] : null;
        public override int Count => mItems.Count;

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
