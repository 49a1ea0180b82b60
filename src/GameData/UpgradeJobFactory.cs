/*
 * Maps a building's tags to the kind of upgrade job it runs: training-center buildings train units
 * and academy buildings upgrade spells. GetUpgradeJobForBuilding rebuilds that job from saved
 * data. It returns null and logs an error when the building has neither tag or the job's template
 * could not be resolved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameData
{
public class UpgradeJobFactory
{
    public UpgradeJobFactory()
    {
    }

	public static bool CanBuildingUpgrade( BuildingTemplate template )
	{
		bool canUpgrade = false;
		if (template.HasTag("academy") || template.HasTag("training_center"))
			canUpgrade = true;

		return canUpgrade;
	}

    public static IUpgradeJob GetUpgradeJobForBuilding(BuildingTemplate template, IDictionary<string,object> data, string buildingId)
    {
        IUpgradeJob job = null;
        // The training center tag is checked first, so a building carrying both tags yields a
        // TrainJob.
        if(template.HasTag("training_center"))
        {
            TrainJob newJob = new TrainJob(data, buildingId);
            // A null template means the job's Decode rejected the data or the template id was
            // unknown.
            if(newJob.Template != null)
            {
                job = newJob;
            }
            else
            {
                Debug.LogError("Bad TrainJob. Ignoring.");
            }
        }
        else if(template.HasTag("academy"))
        {
            SpellUpgradeJob newJob = new SpellUpgradeJob(data, buildingId);
            if(newJob.Template != null)
            {
                job = newJob;
            }
            else
            {
                Debug.LogError("Bad SpellUpgradeJob. Ignoring.");
            }
        }
        else
        {
            Debug.LogError("No UpgradeJob for " + template.name);
        }

        return job;
    }
}
}
