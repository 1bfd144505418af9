using UnityEngine;

/*
 * Crée la caméra de la borne, au-dessus du centre du terrain, avec les plans et l'orientation de la configuration
 */
public class CameraManager : MonoBehaviour
{
    // échelle du terrain (mètres vers unités du monde), celle du WorldModule
    private const float TERRAIN_SCALE = 1 / 128f;

    private Camera mCamera;

    void Awake()
    {
        GameObject lCameraObject = new GameObject("Camera");
        lCameraObject.transform.SetParent(transform);
        mCamera = lCameraObject.AddComponent<Camera>();
        mCamera.nearClipPlane = Config.Camera.NearPlane;
        mCamera.farClipPlane = Config.Camera.FarPlane;
        lCameraObject.transform.position = new Vector3(0, Config.Camera.MaxAltAboveTerrain * TERRAIN_SCALE, 0);
        lCameraObject.transform.rotation = Quaternion.Euler(Config.Camera.InitialRotation);
    }

    public Camera GetCamera()
    {
        return mCamera;
    }
}
