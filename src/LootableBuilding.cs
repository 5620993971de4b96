using UnityEngine;

public class LootableBuilding : BattleBuilding {
    public ResourceType resourceType;
    public int amount;
    int baseAmount;

    BattleUManager uManager;

    protected override void Start() {
        base.Start();
        // The starting amount is the reference for how much loot each point of HP is worth.
        baseAmount = amount;
        uManager = Static.instance.uManager as BattleUManager;
    }

    public override void TakeDamage(int damageTaken) {
        if (dead) return;
        base.TakeDamage(damageTaken);
        // redefine amount of resources; a killing blow past 0 HP hands out no more than is left
        float percent = (float)Mathf.Max(HP, 0) / data.maxHP[idx];
        int amToSab = Mathf.CeilToInt(amount - percent * baseAmount);
        // Single units wait for the next hit, but the killing blow hands out what is left.
        if (amToSab < 1 || (amToSab == 1 && !dead)) return;
        amount -= amToSab;
        
        
        PPlayer.resources[resourceType] += amToSab;
        uManager.resourcesLoot[resourceType] += amToSab;
        GUIManager.instance.SpawnResourceParticles(transform.position, amToSab, resourceType);
        GUIManager.instance.UpdateLoot();
    }
}
