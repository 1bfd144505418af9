using System.Collections.Generic;
using Behaviours;

/*
 * Un noeud du flux de données : un menu (les offices, un département, un office) ou un service.
 * Les champs d'un service (description, city, postal...) restent dans le json : rien ne les lit ici.
 */
public class DataNode
{
    public string Id { get; private set; }
    // Adresse qu'un clic ouvre (NavigateTo) : l'identifiant du noeud
    public string Url { get { return Id; } }
    // Nom affiché par l'élément de menu du noeud
    public string Name { get; private set; }
    public NodeBehaviour Behaviour { get; private set; }
    public List<DataNode> Children { get; private set; }

    public DataNode(string pId, string pName, NodeBehaviour pBehaviour)
    {
        Id = pId;
        Name = pName;
        Behaviour = pBehaviour;
        Children = new List<DataNode>();
    }
}

namespace Behaviours
{
    /*
     * Comment un noeud s'affiche : le menu que sa page ouvre, et le template et le style
     * de son élément dans le menu de son parent
     */
    public class NodeBehaviour
    {
        public string MenuTemplate { get; private set; }
        public string MenuItemTemplate { get; private set; }
        string mMenuItemStyle;

        public Style MenuItemStyle { get { return Style.GetStyle(mMenuItemStyle); } }

        // pJson : l'objet "behaviour" du noeud, null quand le flux n'en donne pas (valeurs par défaut)
        public NodeBehaviour(SimpleJSON.JSONNode pJson)
        {
            MenuTemplate = (string)pJson?["menuTemplate"] ?? "DptMenuList";
            MenuItemTemplate = (string)pJson?["menuItemTemplate"] ?? "DptFirstFicheItem";
            mMenuItemStyle = (string)pJson?["menuItemStyle"] ?? "DptFirstFicheItem";
        }
    }
}
