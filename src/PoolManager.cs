/*
 * Owns every unit and projectile object and reuses them instead of destroying them. Units live in
 * four parallel lists (object, prefab id, UnitManager, UnitStats) that share one index. A
 * dictionary from prefab id to that prefab's units is also kept and handed to each unit's game
 * update and to GetUnitDictionary callers. Spawning reuses the first dead unit of the same prefab,
 * or else instantiates and appends. Because the lists only grow, indices stay stable and update
 * order is creation order. Projectiles follow the same pattern, with inactive objects marking the
 * free ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    /// <summary>
    /// This static handle is set in Awake, so the last PoolManager to wake overwrites it.
    /// </summary>
    public static PoolManager instance;

    private GameObject unitOrganizer;
    private UpgradeTracker upgradeTracker;

    //Prefab id -> every unit root made from that prefab (commanders and sentries by their own id)
    private Dictionary<int, Queue<GameObject>> unitDictionary = new Dictionary<int, Queue<GameObject>>();

    //Every pooled unit in the order it was added: the order of the game updates
    private List<GameObject> units = new List<GameObject>();
    /// <summary>
    /// Entry i of each of these lists belongs to units[i], so all of them must always be appended
    /// together.
    /// </summary>
    private List<int> unitPrefabIds = new List<int>();
    private List<UnitManager> unitManagers = new List<UnitManager>();
    private List<UnitStats> unitStats = new List<UnitStats>();

    /// <summary>
    /// The projectile lists are parallel in the same way and are indexed together.
    /// </summary>
    private List<GameObject> projectileObjects = new List<GameObject>();
    private List<int> projectilePrefabIds = new List<int>();
    private List<Projectile> projectiles = new List<Projectile>();

    void Awake()
    {
        instance = this;
        unitOrganizer = GameObject.Find("/UnitOrganizer");
        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();
    }

    /// <summary>
    /// Returns the live dictionary itself, so callers see units added later.
    /// </summary>
    public Dictionary<int, Queue<GameObject>> GetUnitDictionary()
    {
        return unitDictionary;
    }

    //Commanders and sentries: spawned by the PhotonPlayerManager, updated and searched like any unit
    public void AddPoolUnit(GameObject unit)
    {
        // Uses the object's own instance id as its key, so it forms a one-entry group separate
        // from every prefab group.
        AddUnit(unit.GetInstanceID(), unit);
    }

    /// <summary>
    /// Registers a unit in the dictionary and all four lists at once, looking up its components a
    /// single time here.
    /// </summary>
    private void AddUnit(int prefabId, GameObject unit)
    {
        if (!unitDictionary.ContainsKey(prefabId))
        {
            unitDictionary.Add(prefabId, new Queue<GameObject>());
        }
        unitDictionary[prefabId].Enqueue(unit);

        units.Add(unit);
        unitPrefabIds.Add(prefabId);
        unitManagers.Add(unit.GetComponentInChildren<UnitManager>());
        unitStats.Add(unit.GetComponentInChildren<UnitStats>());
    }

    public void SpawnUnitFromPool(GameObject prefab, Unit unit, int commander, bool clockwise, int spawnPos, int rotation)
    {
        int prefabId = prefab.GetInstanceID();
        int index = -1;

        //Reuse a dead unit of this prefab (its death is game state, the same on every client)
        for (int i = 0; i < units.Count; i++)
        {
            // The scan runs from index 0, so the earliest-created dead unit of that prefab is
            // reused first, and clients that spawned in the same order pick the same one.
            if (unitPrefabIds[i] == prefabId && unitStats[i].isDead)
            {
                index = i;
                break;
            }
        }

        GameObject unitObject;
        if (index >= 0)
        {
            unitObject = units[index];
            // A dead unit may still be active, so switching it off and on makes Unity run its
            // disable and enable callbacks again before setup.
            if (unitObject.activeSelf)
            {
                unitObject.SetActive(false);
            }
            unitObject.transform.rotation = Quaternion.Euler(0, 0, rotation);
            unitObject.SetActive(true);
        }
        else
        {
            // With no free unit, a new one is created at the origin, rotated about z, and parented
            // under the organizer.
            unitObject = Instantiate(prefab, Vector3.zero, Quaternion.Euler(0, 0, rotation));
            unitObject.transform.SetParent(unitOrganizer.transform);
            AddUnit(prefabId, unitObject);
            // The new unit was appended last, so its index is Count - 1.
            index = units.Count - 1;
        }
        // The first child is offset along local y by spawnPos, while the root carries the
        // rotation.
        unitObject.transform.GetChild(0).localPosition = new Vector2(0, spawnPos);

        // Upgrade levels come from the spawning commander's fields, and a commander other than 0,
        // 1 or 2 leaves both at zero.
        int attackUp = 0;
        int healthUp = 0;
        switch (commander)
        {
            case 0:
                attackUp = upgradeTracker.greenAttackUp;
                healthUp = upgradeTracker.greenHealthUp;
                break;
            case 1:
                attackUp = upgradeTracker.blueAttackUp;
                healthUp = upgradeTracker.blueHealthUp;
                break;
            case 2:
                attackUp = upgradeTracker.redAttackUp;
                healthUp = upgradeTracker.redHealthUp;
                break;
        }

        unitStats[index].SetupUnitValues(unit, upgradeTracker);
        unitStats[index].SetUnitUpgrades(attackUp, healthUp);
        unitManagers[index].SetupUnitValues(unit, spawnPos, clockwise, rotation);
    }

    public void GameUpdateActiveUnits()
    {
        // Count is re-read each pass, so a unit appended during this loop is also updated in the
        // same pass, after all older units.
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].activeSelf)
            {
                unitManagers[i].GameUpdate(unitDictionary);
            }
        }
    }

    public void DisplayUpdateActiveUnits()
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].activeSelf)
            {
                unitManagers[i].DisplayUpdate();
            }
        }
    }

    public void SpawnProjectileFromPool(UnitStats attacker, GameObject projectilePrefab, FInt y, FInt z, Transform target, UnitStats targetStats, int damage)
    {
        int prefabId = projectilePrefab.GetInstanceID();
        int index = -1;

        //Projectiles switch themselves off in their game update, so an inactive one is free on every client
        for (int i = 0; i < projectileObjects.Count; i++)
        {
            // Reuses the first inactive projectile made from the same prefab.
            if (projectilePrefabIds[i] == prefabId && !projectileObjects[i].activeSelf)
            {
                index = i;
                break;
            }
        }

        if (index >= 0)
        {
            projectileObjects[index].SetActive(true);
        }
        else
        {
            // Only newly created projectiles get their initial rotation here, from the fixed-point
            // angle converted to float.
            GameObject projectileObject = Instantiate(projectilePrefab, Vector3.zero, Quaternion.Euler(0, 0, (float)z.ToDouble()));
            projectileObject.transform.SetParent(unitOrganizer.transform);
            projectileObjects.Add(projectileObject);
            projectilePrefabIds.Add(prefabId);
            projectiles.Add(projectileObject.GetComponentInChildren<Projectile>());
            index = projectileObjects.Count - 1;
        }

        // Both paths end by setting up the chosen projectile with the attacker, angles, target and
        // damage.
        projectiles[index].ProjectileSetup(attacker, y, z, target, targetStats, damage);
    }

    public void GameUpdateActiveProjectiles()
    {
        // Uses the same creation-order loop as the units, so a projectile created during this pass
        // is updated in it too.
        for (int i = 0; i < projectileObjects.Count; i++)
        {
            if (projectileObjects[i].activeSelf)
            {
                projectiles[i].GameUpdate();
            }
        }
    }

    public void DisplayUpdateActiveProjectiles()
    {
        for (int i = 0; i < projectileObjects.Count; i++)
        {
            if (projectileObjects[i].activeSelf)
            {
                projectiles[i].DisplayUpdate();
            }
        }
    }
}
