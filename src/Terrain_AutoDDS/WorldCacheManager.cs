using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Terrain_AutoDDS
{
    /*
     * Cache des tuiles du terrain : données statiques des noeuds (minmax, MNT présents sur le disque)
     * et chargement par des threads des tuiles affichées (MNT .bin, images rgb et tag .dds) dans les
     * cases de trois Texture2DArray. La case 0 est la tuile sans données (fichiers nodata).
     */
    public class WorldCacheManager
    {
        // nombre de cases des tableaux de textures (autant que de tuiles affichables)
        private const int POOL_SIZE = 512;
        /// <summary>
        /// A DDS file opens with a 4-byte magic and a 124-byte header, so pixel data starts at byte
        /// 128. Every SetPixelData call on a DDS skips it with this offset.
        /// </summary>
        private const int DDS_HEADER_SIZE = 128;
        // lignes du fichier minmax lues par image
        private const int LINES_PER_FRAME = 10000;

        public int mntSideSize;
        public Texture2D forestText;
        public Texture2D waterText;
        public Texture2D dataText;
        public Texture2DArray rgbTextureArray;
        public Texture2DArray tagTextureArray;
        public Texture2DArray heightmapTextureArray;
        public Dictionary<string, NodeStaticData> nodeStaticDataDict = new Dictionary<string, NodeStaticData>();
        public Dictionary<string, byte[]> nodeStreamedElevationDataDict = new Dictionary<string, byte[]>();
        public Dictionary<string, int> ident2texarrayMapper = new Dictionary<string, int>();
        public bool isReady = false;

        // fichiers lus par un thread pour une tuile
        private class RetrievedTile
        {
            public string ident;
            public byte[] heightmap;
            public byte[] rgb;
            public byte[] tag;
        }

        private string mMinmaxPath;
        private string mMntPath;
        private string mRgbPath;
        private string mTagPath;
        // images mises dans la case d'une tuile dont le fichier rgb ou tag manque : celles de la case 0
        private byte[] mRgbNodata;
        private byte[] mTagNodata;
        private Stack<int> mFreeSlots = new Stack<int>();
        private List<string> mRequested = new List<string>();
        private Queue<string> mRequestQueue = new Queue<string>();
        private Queue<RetrievedTile> mRetrieved = new Queue<RetrievedTile>();
        private List<Thread> mThreads = new List<Thread>();

        public WorldCacheManager(string pMinmaxPath, string pMntPath, string pRgbPath, string pTagPath, string pMntNodataPath, string pRgbNodataPath, string pForestPath, string pWaterPath, string pDataPath)
        {
            mMinmaxPath = pMinmaxPath;
            mMntPath = pMntPath;
            mRgbPath = pRgbPath;
            mTagPath = pTagPath;

            forestText = TexturesUtils.TextureFromFile(pForestPath, FilterMode.Bilinear, TextureWrapMode.Clamp);
            waterText = TexturesUtils.TextureFromFile(pWaterPath, FilterMode.Bilinear, TextureWrapMode.Clamp);
            dataText = TexturesUtils.TextureFromFile(pDataPath, FilterMode.Bilinear, TextureWrapMode.Clamp);

            // côté des MNT d'après la taille d'un fichier (side * side * 2 octets) : 67 pour le format DDS tera, 65 pour l'ancien
            string lSample = File.Exists(pMntNodataPath) ? pMntNodataPath : FirstFile(pMntPath);
            // Length / 2 is integer division done before the square root. An 8978-byte file gives
            // 4489 samples, so the side is 67. With no sample file at all, the side defaults to
            // 67.
            mntSideSize = lSample != null ? (int)Math.Round(Math.Sqrt(new FileInfo(lSample).Length / 2)) : 67;

            // R16 holds the two bytes per sample of the .bin files. There are no mipmaps, so each
            // SetPixelData writes level 0 only.
            heightmapTextureArray = new Texture2DArray(mntSideSize, mntSideSize, POOL_SIZE, TextureFormat.R16, false);
            if (File.Exists(pMntNodataPath))
                heightmapTextureArray.SetPixelData(File.ReadAllBytes(pMntNodataPath), 0, 0);

            // Size and format come from the rgb nodata file, or else from any rgb tile. With
            // neither, the array stays null and every rgb step is skipped.
            rgbTextureArray = DdsTextureArray(File.Exists(pRgbNodataPath) ? pRgbNodataPath : FirstFile(pRgbPath));
            // Without a nodata file, tiles that lack an rgb file get a zero-filled image sized
            // like the sample tile.
            mRgbNodata = File.Exists(pRgbNodataPath) ? File.ReadAllBytes(pRgbNodataPath) : EmptyDds(FirstFile(pRgbPath));
            if (rgbTextureArray != null && File.Exists(pRgbNodataPath))
                rgbTextureArray.SetPixelData(mRgbNodata, 0, 0, DDS_HEADER_SIZE);

            // pas de fichier nodata pour les tags : la case 0 reste vide (aucune classe)
            tagTextureArray = DdsTextureArray(FirstFile(pTagPath));
            mTagNodata = EmptyDds(FirstFile(pTagPath));

            // Only slots 1 to 511 are pushed. Slot 0 is never in the stack, so it is never handed
            // to a tile.
            for (int i = POOL_SIZE - 1; i > 0; i--)
                mFreeSlots.Push(i);
        }

        private static string FirstFile(string pDir)
        {
            return Directory.Exists(pDir) ? Directory.EnumerateFiles(pDir).FirstOrDefault() : null;
        }

        /*
         * Image DDS vide (en-tête et pixels à zéro) de la taille du fichier pSample
         */
        private static byte[] EmptyDds(string pSample)
        {
            return pSample == null ? null : new byte[new FileInfo(pSample).Length];
        }

        /*
         * Tableau de textures aux dimensions et au format lus dans l'en-tête du fichier DDS pSample
         */
        private static Texture2DArray DdsTextureArray(string pSample)
        {
            if (pSample == null)
                return null;
            byte[] lHeader = new byte[DDS_HEADER_SIZE];
            using (FileStream lStream = File.OpenRead(pSample))
                lStream.Read(lHeader, 0, DDS_HEADER_SIZE);
            // Height is at byte 12, width at 16, and the four-character code at 84. Any code other
            // than DXT5 is taken as DXT1.
            int lHeight = BitConverter.ToInt32(lHeader, 12);
            int lWidth = BitConverter.ToInt32(lHeader, 16);
            TextureFormat lFormat = Encoding.ASCII.GetString(lHeader, 84, 4) == "DXT5" ? TextureFormat.DXT5 : TextureFormat.DXT1;
            return new Texture2DArray(lWidth, lHeight, POOL_SIZE, lFormat, false);
        }

        /*
         * Lit le fichier minmax (une ligne par noeud : "<ident> <altitude min> <altitude max>")
         * et note les noeuds dont le MNT est sur le disque
         */
        public IEnumerator BuildStaticData()
        {
            HashSet<string> lOnDisk = new HashSet<string>();
            if (Directory.Exists(mMntPath))
            {
                foreach (string lFile in Directory.EnumerateFiles(mMntPath, "*.bin"))
                    lOnDisk.Add(Path.GetFileNameWithoutExtension(lFile));
            }

            string[] lLines = File.ReadAllLines(mMinmaxPath);
            for (int i = 0; i < lLines.Length; i++)
            {
                // A null separator splits on any run of whitespace, tabs included.
                string[] lFields = lLines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (lFields.Length == 3)
                {
                    NodeStaticData lData = new NodeStaticData();
                    lData.hPath = Path.Combine(mMntPath, lFields[0] + ".bin");
                    lData.heightmapExistsOnDisk = lOnDisk.Contains(lFields[0]);
                    lData.minAltitude = int.Parse(lFields[1]);
                    lData.maxAltitude = int.Parse(lFields[2]);
                    // A repeated ident keeps the values of its last line.
                    nodeStaticDataDict[lFields[0]] = lData;
                }
                else if (lLines[i].Trim().Length != 0)
                {
                    Debug.LogError("Erreur de syntaxe dans " + mMinmaxPath + " : " + lLines[i]);
                }

                // Yields after every 10000th line. For example, 25000 lines give two pauses, and
                // isReady is set on the third resume.
                if (i % LINES_PER_FRAME == LINES_PER_FRAME - 1)
                    yield return null;
            }
            isReady = true;
        }

        /*
         * Noeuds affichés à charger (MNT sur le disque, pas encore chargés) ; libère les cases des noeuds qui ne sont plus affichés
         */
        public WorldModuleState PrepareRequests(List<string> pNodes)
        {
            HashSet<string> lShown = new HashSet<string>(pNodes);
            // ToList takes the keys first, since removing from the dictionary while enumerating it
            // would throw.
            foreach (string lIdent in ident2texarrayMapper.Keys.Where(k => !lShown.Contains(k)).ToList())
            {
                mFreeSlots.Push(ident2texarrayMapper[lIdent]);
                ident2texarrayMapper.Remove(lIdent);
                nodeStreamedElevationDataDict.Remove(lIdent);
            }

            mRequested.Clear();
            foreach (string lIdent in pNodes)
            {
                NodeStaticData lData;
                // Requests are capped at the free slot count, so MakeTexturesFromRetrievedData
                // never pops an empty stack.
                if (mRequested.Count < mFreeSlots.Count && !ident2texarrayMapper.ContainsKey(lIdent)
                    && nodeStaticDataDict.TryGetValue(lIdent, out lData) && lData.heightmapExistsOnDisk)
                {
                    mRequested.Add(lIdent);
                }
            }
            return WorldModuleState.ReadyToRequest;
        }

        public WorldModuleState PrepareThreads()
        {
            mRequestQueue.Clear();
            foreach (string lIdent in mRequested)
                mRequestQueue.Enqueue(lIdent);
            mRetrieved.Clear();
            mThreads.Clear();
            return WorldModuleState.ThreadsReady;
        }

        public WorldModuleState LaunchThreads(int pThreadNb)
        {
            for (int i = 0; i < pThreadNb; i++)
            {
                Thread lThread = new Thread(ReadRequestedTiles);
                lThread.IsBackground = true;
                mThreads.Add(lThread);
                lThread.Start();
            }
            return WorldModuleState.ThreadsLaunched;
        }

        /*
         * Travail d'un thread : lit les fichiers des tuiles demandées jusqu'à ce que la file soit vide
         */
        private void ReadRequestedTiles()
        {
            while (true)
            {
                RetrievedTile lTile = new RetrievedTile();
                // Checking and dequeuing under one lock keeps two threads from taking the same
                // last ident. The file reads stay outside the lock.
                lock (mRequestQueue)
                {
                    if (mRequestQueue.Count == 0)
                        return;
                    lTile.ident = mRequestQueue.Dequeue();
                }
                // Read without an existence check. Only nodes whose .bin was listed by
                // BuildStaticData are ever requested.
                lTile.heightmap = File.ReadAllBytes(Path.Combine(mMntPath, lTile.ident + ".bin"));
                lTile.rgb = ReadIfExists(mRgbPath, lTile.ident);
                lTile.tag = ReadIfExists(mTagPath, lTile.ident);
                // MakeTexturesFromRetrievedData dequeues without this lock, so it should run only
                // after WaitForRequestedData sees no thread alive.
                lock (mRetrieved)
                    mRetrieved.Enqueue(lTile);
            }
        }

        private static byte[] ReadIfExists(string pDir, string pIdent)
        {
            string lPath = pDir == null ? null : Path.Combine(pDir, pIdent + ".dds");
            // A missing folder or file gives null, and the nodata image then fills the slot.
            return File.Exists(lPath) ? File.ReadAllBytes(lPath) : null;
        }

        public WorldModuleState WaitForRequestedData()
        {
            // Polls instead of joining, so the main thread is not blocked.
            if (mThreads.Any(t => t.IsAlive))
                return WorldModuleState.WaitingForRequestedData;
            return WorldModuleState.RequestedDataRetrieved;
        }

        /*
         * Place au plus pMaxTiles tuiles lues dans des cases libres des tableaux de textures
         */
        public WorldModuleState MakeTexturesFromRetrievedData(int pMaxTiles)
        {
            for (int i = 0; i < pMaxTiles && mRetrieved.Count > 0; i++)
            {
                RetrievedTile lTile = mRetrieved.Dequeue();
                int lSlot = mFreeSlots.Pop();
                heightmapTextureArray.SetPixelData(lTile.heightmap, 0, lSlot);
                if (rgbTextureArray != null)
                    rgbTextureArray.SetPixelData(lTile.rgb ?? mRgbNodata, 0, lSlot, DDS_HEADER_SIZE);
                if (tagTextureArray != null)
                    tagTextureArray.SetPixelData(lTile.tag ?? mTagNodata, 0, lSlot, DDS_HEADER_SIZE);
                ident2texarrayMapper[lTile.ident] = lSlot;
                nodeStreamedElevationDataDict[lTile.ident] = lTile.heightmap;
            }
            // If more tiles are pending than pMaxTiles, the caller is sent back to this step. For
            // example, 300 tiles at 120 per call take three calls.
            return mRetrieved.Count == 0 ? WorldModuleState.TexturesReady : WorldModuleState.RequestedDataRetrieved;
        }

        public void UpdateTextureArray()
        {
            // Uploads the SetPixelData writes to the GPU. The argument is false because the arrays
            // have no mipmaps to rebuild.
            heightmapTextureArray.Apply(false);
            if (rgbTextureArray != null)
                rgbTextureArray.Apply(false);
            if (tagTextureArray != null)
                tagTextureArray.Apply(false);
        }
    }
}
