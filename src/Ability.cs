using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameData;
using GarleVel.Battle;

[System.Serializable]
public class Ability
{
    public enum AbilityType
    {
        Undefined   = -1,
        Damage      = 0,
        Heal,
        Shield,
        BuffOther,
        Debuff,
        BuffSelf,
        RunicColumnDefense,
        RunicColumnOffense,
        LightningGeneratorDefense,
        LightningGeneratorOffense,
        PhoenixTotemDefense,
        PhoenixTotemOffense
    }

    public string ID = string.Empty;

    public AbilityType Type;
    public float Cooldown { get; private set; }
    /// <summary>
    /// An absolute Time.time value, not a duration. 0 means ready.
    /// </summary>
    private float CooldownEndTime = 0;

    public string[] EffectNames;
    public string   SoundName = string.Empty;
    public string   TargetEffectName = string.Empty;
    public string   TargetSoundName = string.Empty;

    /// <summary>
    /// Attributes differ by the type of ability.
    /// An ability of type "Damage" has
    /// - Attack (which is the amount of damage)
    /// 
    /// An ability of type Dwarf Shield has:
    /// - Effect value 
    /// - and it's duration
    /// </summary>
    private ELNERO_List<AbilityAttribute> attributes = new ELNERO_List<AbilityAttribute>();

    // Convenience accessors
    public AbilityAttribute Attribute1 { get { return GetAttribute(1); } }
    public AbilityAttribute Attribute2 { get { return GetAttribute(2); } }
    public AbilityAttribute Attribute3 { get { return GetAttribute(3); } }

    /// <summary>
    /// Returns the attribute as an AbilityAttribute
    /// </summary>
    /// <param name="index1based">Index of the attribute where it is 1-based</param>
    /// <returns>The attribute at that index</returns>
    public AbilityAttribute GetAttribute(int index1based)
    {
        if (index1based < 1)
        {
            Debug.LogError("Ability attributes are 1-based");
            return null;
        }

        // Convert to 0 based index.
        int index = index1based - 1;

        if (index >= attributes.Count)
        {
            return null;
        }

        return attributes[index];
    }

    public Ability()
    {
    }

    /// <summary>
    /// Cooldown starts at 0 until AssignData or AssignDefaultData sets it.
    /// </summary>
    public Ability(AbilityType type = AbilityType.Damage, string[] effectnames = null, string soundname = "")
    {
        this.Type = type;
        this.EffectNames = effectnames;
        this.SoundName = soundname;
        this.Cooldown = 0;
    }

    public bool IsReady()
    {
        // A strict comparison, so with Cooldown 10 triggered at time 5, the ability becomes ready
        // only after time 15.
        return Time.time > CooldownEndTime;
    }

    public void TriggerCooldown()
    {
        CooldownEndTime = Time.time + Cooldown;
    }

    public bool UsesAttackAnimation()
    {
        return AbilityResolver.UseAttackAnimation(this);
    }

    public bool CanUse(ICombatEntity source, out ICombatEntity target)
    {
        return AbilityResolver.CanUse(source, this, out target);
    }

    public void Apply(ICombatEntity source, ICombatEntity target)
    {
        // Note: Should the effectProperties be associated with the ability temlate on each target?
        // ... no, that wouldn't make sense for dwarfs.

        GameObject effectProperties = null;

        // Spawn effectName
        if (!string.IsNullOrEmpty(TargetEffectName))
        {
            // The effect object is parented to the target at its origin so it follows the target
            // while it lives.
            effectProperties = Singleton<ObjectManager>.Instance.GetObject(TargetEffectName);
            effectProperties.transform.parent = target.GetGameObject().transform;
            effectProperties.transform.localPosition = Vector3.zero;
        }
        
        // Play soundName
        SoundManager.PlaySoundAndForget(TargetSoundName);

        // Resolve ability on the target, which might have an effect and/or a
        // duration that needs to be set up.
        AbilityResolver.Resolve(source, this, target, effectProperties);
    }

    /// <summary>
    /// Attributes are appended in the dictionary's key enumeration order, so that order decides
    /// which value is Attribute1, Attribute2 and so on.
    /// </summary>
    public void AssignData(AbilityTemplate uat)
    {
        this.Cooldown = uat.Cooldown;

        IEnumerator<string> attributeIterator = uat.Attributes.Keys.GetEnumerator();
        while (attributeIterator.MoveNext())
        {
            object attribute = null;
            if (uat.Attributes.TryGetValue(attributeIterator.Current, out attribute))
            {
                this.attributes.Add(new AbilityAttribute(attribute));
            }
            else
            {
                Debug.LogWarning("Could not assign ability attribute for key " + attributeIterator.Current);
            }
        }

        if (Attribute1 == null)
        {
            Debug.LogError("Attribute 1 is null on " + ID);
            attributes.Add(new AbilityAttribute(100));
        }

        if (Attribute2 == null)
        {
            attributes.Add(new AbilityAttribute(10));
        }

        if (Attribute3 == null)
        {
            attributes.Add(new AbilityAttribute(10));
        }
    }

    /// <summary>
    /// Fallback with cooldown 10 and attributes 100, 10 and 10, the same values AssignData
    /// substitutes for missing ones.
    /// </summary>
    public void AssignDefaultData()
    {
        this.Cooldown = 10;

        this.attributes.Add(new AbilityAttribute(100));
        this.attributes.Add(new AbilityAttribute(10));
        this.attributes.Add(new AbilityAttribute(10));
    }

    /// <summary>
    /// Matches by reference. Returns -1 if the ability is not on the unit.
    /// </summary>
    public static int AbilityToIndex(Unit unit, Ability ability)
    {
        for (int i = 0; i < unit.Abilities.Length; i++)
        {
            if (unit.Abilities[i] == ability)
            {
                return i;
            }
        }
        return -1;
    }

    public static Ability IndexToAbility(Unit unit, int index)
    {
        if (index >= 0 && index < unit.Abilities.Length)
        {
            return unit.Abilities[index];
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// Comparison for List.Sort that orders abilities by ascending cooldown. CooldownReverseSort
    /// below orders by descending cooldown.
    /// </summary>
    public static int CooldownSort(Ability a, Ability b)
    {
        return (a.Cooldown.CompareTo(b.Cooldown));
    }

    public static int CooldownReverseSort(Ability a, Ability b)
    {
        return (b.Cooldown.CompareTo(a.Cooldown));
    }

    /// <summary>
    /// Returns a list of tags that this ability can target for defensive magic-based buildings. If
    /// this ability isn't one of those defensive magic-based building abilities, returns an empty list.
    /// </summary>
    public IList<string> GetDefensiveMagicBuildingValidTargetBuildingTags()
    {
        // Each defensive building type keeps its target tags at a different attribute position.
        switch (Type)
        {
            case AbilityType.RunicColumnDefense:
                return GetAttribute(8).StringList;
            case AbilityType.LightningGeneratorDefense:
                return GetAttribute(5).StringList;
            case AbilityType.PhoenixTotemDefense:
                return GetAttribute(6).StringList;
            default:
                // Will NREF if you call the GetAttribute(index) method so
                // default to an empty list.
                return new ELNERO_List<string>();
        }
    }

    public int GetDamageValue()
    {
        // Only the offensive magic building types are handled here. Every other type yields 0
        // without reading attributes.
        switch (Type)
        {
            case AbilityType.RunicColumnOffense:
                return GetAttribute(2).Int;
            case AbilityType.LightningGeneratorOffense:
                return GetAttribute(3).Int;
            case AbilityType.PhoenixTotemOffense:
                return GetAttribute(2).Int;
            default:
                // Will NREF if you call the GetAttribute(index) method so
                // default to 0.
                return 0;
        }
    }
    
    /// <summary>
    /// One config value, kept as either a string list or a string that may also parse as an int
    /// and/or a float. For example, "5" is an int, a float and a string, while "2.5" is a float and
    /// a string.
    /// </summary>
    public class AbilityAttribute
    {
        private int         _int;
        private float       _float;
        private string      _string;
        private IList<string> _stringList;


        public AbilityAttribute(object o)
        {
            // Check for a list of strings
            // IList<object> and IList<string> are not 2 implementations of the same interface.
            // Therefor, the cast of test is just to create the pointer a, in the var case
            // doesn't do what I think it does.
            IList<object> t = o as IList<object>;
            // Only a list typed as IList<object> takes this path. Each element is stored through
            // ToString().
            if (t != null)
            {
                _stringList = new ELNERO_List<string>();
                // Converts to List<string>
                for (int i = 0; i < t.Count; i++)
                {
                    _stringList.Add(t[i].ToString());
                }
                IsStringList = true;
            }
            else
            {
                _string = o.ToString();
                IsString = true;

                _int = -1;
                // When parsing fails, TryParse overwrites the -1 it was given, so a non-numeric
                // value still has a number stored.
                IsInt = int.TryParse(_string, out _int);

                _float = -1;
                IsFloat = float.TryParse(_string, out _float);
            }
        }

        public bool IsInt { get; private set; }
        public bool IsFloat { get; private set; }
        public bool IsString { get; private set; }
        public bool IsStringList { get; private set; }

        public int Int { 
            get
            {
                if (!IsInt)
                {
                    Debug.LogError("Attribute is not an int!");
                }

                return _int; 
            }
        }
        public float Float { 
            get
            {
                if (!IsFloat)
                {
                    Debug.LogError("Attribute is not a float!");
                }

                return _float; 
            }
        }
        public string String { 
            get
            {
                if (!IsString)
                {
                    Debug.LogError("Attribute is not a string!");
                }

                return _string; 
            }
        }
        public IList<string> StringList
        {
            get
            {
                // NOTE: This is creating a list with a single string if it is not already a list.
                // This is to agree with the code that expects a list since some values are defined
                // as singular, like "struct_rune_stone" instead of a list with 1 element. This
                // is the disagreement with the GameData.content.d.ts where the values are defined
                // as list of 1 element only.
                if (!IsStringList && !string.IsNullOrEmpty(_string))
                {
                    _stringList = new ELNERO_List<string>();
                    _stringList.Add(_string);
                    IsStringList = true;
                    return _stringList;
                }

                if (!IsStringList)
                {
                    Debug.LogError("Attribute is not a list of strings!");
                    return new ELNERO_List<string>();
                }

                return _stringList; 
            }
        }
    }
}
