using UnityEngine;

namespace Terrain_AutoDDS
{
    /*
     * Quadtree implicite du terrain : un noeud est nommé "0" (la racine) suivi d'un chiffre par niveau,
     * dans l'ordre de GetFinestTileNameAndUVUnder : 0 = -x+z, 1 = -x-z, 2 = +x+z, 3 = +x-z
     */
    public class QuadTree
    {
        private Bounds mRootBounds;
        private int mLodNb;

        /*
         * pBounds : la boîte de la racine (les enfants gardent sa hauteur : l'altitude des tuiles vient du minmax)
         * pLodNb : nombre de niveaux, les feuilles sont au niveau pLodNb - 1 (noms de pLodNb caractères)
         * pHeight : hauteur maximale du terrain, non utilisée pour les boîtes
         */
        public QuadTree(Bounds pBounds, int pLodNb, float pHeight)
        {
            mRootBounds = pBounds;
            mLodNb = pLodNb;
        }

        public Bounds GetAABB(string pIdent)
        {
            Vector3 lCenter = mRootBounds.center;
            Vector3 lSize = mRootBounds.size;
            for (int i = 1; i < pIdent.Length; i++)
            {
                lSize.x *= 0.5f;
                lSize.z *= 0.5f;
                int lDigit = pIdent[i] - '0';
                lCenter.x += (lDigit < 2 ? -0.5f : 0.5f) * lSize.x;
                lCenter.z += (lDigit % 2 == 0 ? 0.5f : -0.5f) * lSize.z;
            }
            return new Bounds(lCenter, lSize);
        }

        public int GetLevel(string pIdent)
        {
            return pIdent.Length - 1;
        }

        public bool IsLeaf(string pIdent)
        {
            return pIdent.Length >= mLodNb;
        }

        public string GetChild(string pIdent, int pIndex)
        {
            return pIdent + pIndex;
        }

        public float SqrDistance(string pIdent, Vector3 pPoint)
        {
            return GetAABB(pIdent).SqrDistance(pPoint);
        }
    }
}
