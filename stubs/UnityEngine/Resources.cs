// Stand-in of the Unity engine: Resources (JSON prefab files and PNG/JPG textures under Application.dataPath/Resources).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // "<path>.prefab" : un GameObject hors scène (asset) ; "<path>.png" ou ".jpg" : une Texture2D ; null sinon
        public static Object Load(string path, Type systemType)
        {
            foreach (string lExt in new[] { ".prefab", ".png", ".jpg" })
            {
                string lFile = Path.Combine(Path.Combine(Application.dataPath, "Resources"), path) + lExt;
                Object lAsset;
                // Only GameObject and Texture2D, or a type they derive from, get past this check,
                // so Load<Sprite>, Load<TextAsset> or Load with a component type gives null in
                // this stub, whereas Unity returns the sprite, the text asset, or that component
                // on the prefab's root object.
                if (!File.Exists(lFile) || !systemType.IsAssignableFrom(lExt == ".prefab" ? typeof(GameObject) : typeof(Texture2D)))
                {
                    continue;
                }
                if (!sCache.TryGetValue(lFile, out lAsset) || !lAsset)
                {
                    sCache[lFile] = lAsset = lExt == ".prefab" ? Build((Dictionary<string, object>)ParseJson(File.ReadAllText(lFile)), true) : LoadTexture(lFile);
                }
                return lAsset;
            }
            return null;
        }

        static Texture2D LoadTexture(string pFile)
        {
            Texture2D lTex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(pFile) };
            lTex.LoadImage(File.ReadAllBytes(pFile));
            return lTex;
        }

        // Construit la hiérarchie décrite hors scène (pas d'Awake) ; pAsset : l'objet garde sa description
        internal static GameObject Build(Dictionary<string, object> pNode, bool pAsset) => Build(() => BuildNode(pNode, pAsset));

        internal static GameObject Build(Func<GameObject> pBuild)
        {
            GameObject.sBuilding++;
            try
            {
                return pBuild();
            }
            finally
            {
                GameObject.sBuilding--;
            }
        }

        static GameObject BuildNode(Dictionary<string, object> pNode, bool pAsset)
        {
            object lValue;
            GameObject lGo = new GameObject(pNode.TryGetValue("name", out lValue) ? (string)lValue : "GameObject");
            if (pNode.TryGetValue("layer", out lValue))
            {
                lGo.layer = Convert.ToInt32(lValue);
            }
            if (pNode.TryGetValue("components", out lValue))
            {
                foreach (Dictionary<string, object> lDesc in (List<object>)lValue)
                {
                    string lName = (string)lDesc["type"];
                    Type lType = FindType(lName);
                    if (lType == null)
                    {
                        Debug.LogError("Type de composant introuvable : " + lName);
                        continue;
                    }
                    Component lComp = lGo.AddComponent(lType);
                    foreach (KeyValuePair<string, object> lPair in lDesc)
                    {
                        if (lPair.Key != "type")
                        {
                            SetMember(lComp, lPair.Key, lPair.Value);
                        }
                    }
                }
            }
            if (pNode.TryGetValue("children", out lValue))
            {
                foreach (Dictionary<string, object> lChild in (List<object>)lValue)
                {
                    BuildNode(lChild, pAsset).transform.SetParent(lGo.transform, false);
                }
            }
            lGo.mActiveSelf = !(pNode.TryGetValue("active", out lValue) && false.Equals(lValue));
            lGo.mSource = pAsset ? pNode : null;
            return lGo;
        }

        // Nom court ou complet d'un type de composant, dans tous les assemblys chargés
        static Type FindType(string pName)
        {
            Type lFound;
            if (!sTypes.TryGetValue(pName, out lFound))
            {
                lFound = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                    .Where(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == pName || t.Name == pName)).OrderBy(t => t.FullName != pName).FirstOrDefault();
                sTypes[pName] = lFound;
            }
            return lFound;
        }

        static Type[] Types(Assembly pAssembly)
        {
            try
            {
                return pAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        // Propriété ou champ public
        static void SetMember(Component pComp, string pName, object pValue)
        {
            PropertyInfo lProp = pComp.GetType().GetProperty(pName);
            FieldInfo lField = pComp.GetType().GetField(pName);
            if (lProp?.GetSetMethod() != null)
            {
                lProp.SetValue(pComp, ToType(pValue, lProp.PropertyType));
            }
            else if (lField != null)
            {
                lField.SetValue(pComp, ToType(pValue, lField.FieldType));
            }
            else
            {
                Debug.LogWarning("Membre public inconnu : " + pComp.GetType().Name + "." + pName);
            }
        }

        static object ToType(object pValue, Type pType)
        {
            if (pValue is List<object> lList)
            {
                float F(int i) => i < lList.Count ? Convert.ToSingle(lList[i]) : 0f;
                if (pType == typeof(Vector2)) return new Vector2(F(0), F(1));
                if (pType == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
                if (pType == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
                if (pType == typeof(Color)) return new Color(F(0), F(1), F(2), lList.Count > 3 ? F(3) : 1f);
            }
            Color lColor;
            if (pValue is string lText && pType == typeof(Color))
            {
                ColorUtility.TryParseHtmlString(lText, out lColor);
                return lColor;
            }
            return pValue == null ? null : Convert.ChangeType(pValue, pType, CultureInfo.InvariantCulture);
        }

        // Lecteur JSON minimal : objets en Dictionary, tableaux en List, nombres en double
        static readonly Regex sToken = new Regex(@"\s*(""(?:\\.|[^""\\])*""|[{}\[\],:]|[^\s{}\[\],:]+)");

        static object Json(List<string> pTokens, ref int i)
        {
            string lToken = pTokens[i++];
            if (lToken == "{" || lToken == "[")
            {
                Dictionary<string, object> lObj = new Dictionary<string, object>();
                List<object> lArray = new List<object>();
                while (pTokens[i] != "}" && pTokens[i] != "]")
                {
                    if (lToken == "{")
                    {
                        string lKey = (string)Json(pTokens, ref i);
                        i++;
                        lObj[lKey] = Json(pTokens, ref i);
                    }
                    else
                    {
                        lArray.Add(Json(pTokens, ref i));
                    }
                    i += pTokens[i] == "," ? 1 : 0;
                }
                i++;
                return lToken == "{" ? lObj : (object)lArray;
            }
            if (lToken[0] == '"') return Regex.Unescape(lToken.Substring(1, lToken.Length - 2));
            if (lToken == "true" || lToken == "false") return lToken == "true";
            return lToken == "null" ? null : (object)double.Parse(lToken, CultureInfo.InvariantCulture);
        }

        static object ParseJson(string pText)
        {
            List<string> lTokens = new List<string>();
            foreach (Match lMatch in sToken.Matches(pText))
            {
                lTokens.Add(lMatch.Groups[1].Value);
            }
            int i = 0;
            return Json(lTokens, ref i);
        }
    }
}
