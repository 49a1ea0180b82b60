/*
 * Sends a building's workers out to a target building and brings them back, as a player warband of
 * units. Start primes the unit factory and creates the warband. SetTarget and ClearTarget launch
 * the SendOutWorkers and ReturnWorkers coroutines, which wait on the shared status field so they
 * don't run over setup or each other. Each frame, Update tops the warband up to the building level
 * while Working. While ReturningToWorkshop, it hits the members that reach the entrance and goes
 * Idle once none are left. When realm units are not shown, only the workshop tween is played or
 * stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameData;


[RequireComponent(typeof(Building))]
public class WorkerBuilding : ELNERO_MonoBehaviour
{
    /// <summary>
    /// SettingUp and the two moving states make the other coroutine wait. Working and
    /// ReturningToWorkshop are acted on each frame in Update.
    /// </summary>
    private enum Status
    {
        SettingUp,
        Idle,
        SendingOutWorkers,
        Working,
        ReturningToWorkshop,
    }

    /// <summary>
    /// Tile distance from the entrance within which a returning worker is hit.
    /// </summary>
    private const float DistForReturn = 3f;
    public string WorkerTemplate;

    private Building _inst;
    private Building target;
    private GarleVel.Battle.Warband warband;
    private BuildingAnimatorWorkshopSubordinate workshopVisuals;

    private Status status = Status.Idle;

    /// <summary>
    /// Looks up the required Building component on first use and caches it.
    /// </summary>
    public Building building
    {
        get
        {
            if(this._inst == null)
            {
                this._inst = this.GetComponent<Building>();
            }
            return this._inst;
        }
    }

    public Building TargetBldg{
        get
        {
            return this.target;
        }
    }

    /// <summary>
    /// Yields null while no target is set.
    /// </summary>
    public GameData.BuildingInstance TargetInst{
        get
        {
            if(this.target != null)
                return this.target.Data;
            return null;
        }
    }

    /// <summary>
    /// Runs as a coroutine so factory priming can span frames. Status stays SettingUp until the
    /// warband exists, which holds back both worker coroutines.
    /// </summary>
    IEnumerator Start()
    {
        
        this.status = Status.SettingUp;

        BuildingAnimatorWorkshopSubordinate[] vis = GetComponentsInChildren<BuildingAnimatorWorkshopSubordinate>(true);

        // Only the first animator found among the children is used, inactive ones included.
        if (vis.Length == 0)
        {
            Debug.LogError("Could not find BuildingAnimatorWorkshopSubordinate in children");
        }
        else
        {
            this.workshopVisuals = vis[0];
            this.workshopVisuals.StopTween();
        }

        if (QualityManager.ShouldShowRealmUnits())
        {
            UnitTemplate template = ResourceManager.Instance.TemplateDatabase.LookupUnit( this.WorkerTemplate );

            List<UnitTemplate> list = new List<UnitTemplate>();
            list.Add(template);
            // Steps the priming enumerator by hand and passes on each value it yields, so Start
            // waits until priming ends.
            IEnumerator enumer = GameDataLoader.Instance.MyUnitFactory.PrimeUnitFactory(list);
            while (enumer.MoveNext())
                yield return enumer.Current;
        }

        // The building's instance id is part of the name, so each workshop gets its own warband.
        this.warband = new GarleVel.Battle.Warband("workshop" + building.GetInstanceID(), "workshop", GameData.Team.Player, string.Empty, false, false, false);


        this.status = Status.Idle;
    }

    /// <summary>
    /// Every call starts a new send-out, which waits out any setup or return still in progress.
    /// </summary>
    public void SetTarget(Building newTarget)
    {
        this.target = newTarget;
        StartCoroutine( this.SendOutWorkers() );
    }

    public void ClearTarget()
    {
        this.target = null;
        StartCoroutine( this.ReturnWorkers() );
    }

    public bool HasTarget()
    {
        return this.target != null;
    }

    private IEnumerator SendOutWorkers()
    {
        if (!QualityManager.ShouldShowRealmUnits())
        {
            this.workshopVisuals.PlayTween();
            yield break;
        }

        // Waits until setup or an ongoing return has finished before spawning.
        while(this.status == Status.SettingUp || this.status == Status.ReturningToWorkshop)
            yield return null;

        // The target may have been cleared while this was waiting.
        if(this.target != null)
        {
            this.status = Status.SendingOutWorkers;
            UnitTemplate template = ResourceManager.Instance.TemplateDatabase.LookupUnit( this.WorkerTemplate );
            if(template != null)
            {
                int level = building.Data.level;
                // The entrance tile is the base location minus the first perimeter entry.
                // ReturnWorkers and Update use the same tile.
                Vector2 tileloc = building.GetTileMapBaseLoc() - building.Perimeter[0];
                // Tops the warband up to the building level: one worker is created for each
                // missing member.
                for(int numLeft = this.warband.GetNumMembers(); numLeft < level; numLeft++ )
                {
                    // Each worker's unit level is the building level. With level 3 and one
                    // existing member, two workers are made.
                    UnitInstance instance = new UnitInstance(template, level);
                    Unit unit = GameDataLoader.Instance.MyUnitFactory.CreateUnit( instance, GameData.Team.Player );
                    unit.Data.location = building.Data.id;
                    unit.AiSystem = unit.GetComponent<UnitAISystem>();
                    this.warband.AddToWarband( unit );
                    // Once the warband is deployed, each new member is placed and shown here.
                    // Otherwise the Deploy call below places them all together.
                    if(this.warband.IsDeployed())
                    {
                        Vector3 worldloc = TileMap.Instance.GetWorldPosFromTileLoc( tileloc );
                        unit.transform.localPosition = worldloc;
                        unit.gameObject.SetActive(true);
                        unit.UpdateDrawOrder();
                    }
                }
                if(!this.warband.IsDeployed())
                {
                    this.warband.Deploy(tileloc, true, true);
                }
            }

            // Waits one frame before any orders are issued.
            yield return null;
            this.status = Status.Working;

            // Rechecked because ClearTarget may have run during the yield.
            if(this.target != null)
            {
                if(this.warband.GetNumMembers() > 0)
                {
                    Vector2 targetpos = target.GetTileMapBaseLoc() - target.Perimeter[0];
                    GarleVel.Battle.Order move = GarleVel.Battle.OrderFactory.CreateMoveOrder( GarleVel.Battle.Target.CreateForWaypoint( targetpos ), this.warband.LeadUnit );
                    this.warband.IssueOrder( move, false );

                    // Each member's location data now points at the target building.
                    for( int i = 0; i < this.warband.members.Count; i++ ){
                        this.warband.members[i].Data.location = target.Data.id;
                    }

                }
                this.workshopVisuals.PlayTween();
            }
            else
            {
                // Something went wrong, return the workers.
                StartCoroutine(this.ReturnWorkers());
            }
        }

    }

    /// <summary>
    /// Orders every member back to the entrance and switches to ReturningToWorkshop. Update then
    /// finishes the return.
    /// </summary>
    private IEnumerator ReturnWorkers()

    {
        if (!QualityManager.ShouldShowRealmUnits())
        {
            this.workshopVisuals.StopTween();
            yield break;
        }

        // Waits until setup or an ongoing send-out has finished.
        while(this.status == Status.SettingUp || this.status == Status.SendingOutWorkers)
            yield return null;

        if(this.warband.GetNumMembers() > 0)
        {
            Vector2 tilepos = building.TileMapBaseLoc - building.Perimeter[0];
            for( int i = 0; i < this.warband.members.Count; i++ ){
                this.warband.members[i].Data.location = building.Data.id;
            }
            this.target = null;

            GarleVel.Battle.Order move = GarleVel.Battle.OrderFactory.CreateMoveOrder( GarleVel.Battle.Target.CreateForWaypoint( tilepos ), this.warband.LeadUnit );
            this.warband.IssueOrder( move, false );
        }
        this.workshopVisuals.StopTween();
        // This is set even when the warband is empty. In that case Update finds zero members on
        // its next pass and goes straight to Idle.
        this.status = Status.ReturningToWorkshop;
    }

   private void Update()
   {
        switch(this.status)
        {
            case Status.SettingUp:
            break;

            case Status.Idle:
            break;

            case Status.SendingOutWorkers:
            break;

            // StartCoroutine runs SendOutWorkers up to its first yield at once. With a target set,
            // the status leaves Working in that same frame, so only one top-up starts per frame.
            case Status.Working:
            {
                // Sends out more workers while the warband is smaller than the building level.
                if(this.warband.GetNumMembers() < building.Data.level)
                {
                    StartCoroutine( this.SendOutWorkers() );
                }
            }
            break;

            case Status.ReturningToWorkshop:
            {
                Vector2 entrancePos = building.GetTileMapBaseLoc() - building.Perimeter[0];
                for(int i = 0; i < this.warband.members.Count; i++)
                {
                    // Members within DistForReturn tiles of the entrance are hit with int.MaxValue
                    // damage.
                    if( (entrancePos-this.warband.members[i].GetTileMapBaseLoc()).magnitude < DistForReturn)
                    {
                        this.warband.members[i].Hit( int.MaxValue );
                    }
                }

                // Idle is reached only once the warband reports no members.
                if(this.warband.GetNumMembers() == 0)
                {
                    this.status = Status.Idle;
                }
            }
            break;

            default:
            break;
        }
    }
}
