using UnityEngine;

/*
 * Adresse issue d'une recherche (ou du point de départ par défaut de la mobilité)
 */
public class SearchAdressInfo
{
    public string label;
    public string city;
    public string address;
    public string[] communeCode;
    public Vector2 centerPointLambert;
    public string type;

    public SearchAdressInfo(string pLabel, string pCity, string pAddress, string[] pCommuneCode, Vector2 pCenterPointLambert, string pType)
    {
        label = pLabel;
        city = pCity;
        address = pAddress;
        communeCode = pCommuneCode;
        centerPointLambert = pCenterPointLambert;
        type = pType;
    }
}
