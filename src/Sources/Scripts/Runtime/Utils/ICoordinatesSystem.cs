using UnityEngine;

/*
 * Passage des coordonnées géographiques aux positions du monde 3D (implémenté par le WorldModule)
 */
public interface ICoordinatesSystem
{
    float Scale { get; }

    Vector3[] GPSToWorld(GPSCoords[] pCoords);
}
