/*
 * Coordonnées géographiques (Lambert93 ou WGS selon l'appelant) : x = longitude, z = latitude, y = altitude
 */
public struct GPSCoords
{
    public double longitude;
    public double latitude;
    public double altitude;

    public GPSCoords(double pX, double pY)
    {
        longitude = pX;
        latitude = pY;
        altitude = 0;
    }

    /*
     * Même ordre que les axes du monde (x, y, z), pour que WorldToGPS inverse GPSToWorld
     */
    public GPSCoords(double pX, double pY, double pZ)
    {
        longitude = pX;
        altitude = pY;
        latitude = pZ;
    }
}
