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
        int lootAmount = Mathf.CeilToInt(amount - percent * baseAmount);
        // Single units wait for the next hit, but the killing blow hands out what is left.
        if (lootAmount < 1 || (lootAmount == 1 && !dead)) return;
        amount -= lootAmount;
        
        
        PPlayer.resources[resourceType] += lootAmount;
        uManager.resourcesLoot[resourceType] += lootAmount;
        GUIManager.instance.SpawnResourceParticles(transform.position, lootAmount, resourceType);
        GUIManager.instance.UpdateLoot();
    }
}
