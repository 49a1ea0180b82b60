/*
 * Base for factories that turn a BuildingInstance into a Building; subclasses may override realm
 * priming and clearing, and Start resolves the basement layer index from its name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GameData
{
    public abstract class BuildingFactory : GameItemFactory
    {
        public Transform emptyBuildingPrefab;

        public bool showDebugFootprint = false;
        public bool showDebugPerimeter = false;
		
        protected int basementLayer;
        public string basementLayerName = "BasemapOnly";

        public abstract Building CreateBuilding(BuildingInstance buildingInstance);
	
        public virtual void Start()
        {
            // NameToLayer gives -1 if no layer has this name.
            basementLayer = LayerMask.NameToLayer(basementLayerName);
        }
	
        public virtual IEnumerator PrimeFactoryForRealm(RealmInstance realm)
        {
            Debug.Log("base prime factory");
            yield return null;
        }
		
        public virtual void ClearFactory()
        {
		
        }
    }
}
