using System;
using UnityEngine;

[Serializable]
public class Item
{
    // The name of the item.
    public string name;
    
    // An identifier for use with switch statements and the like.
    public ItemId id;
    
    // The index of the item in the main items list.
    public int itemIndex;
    
    // The index of the item in the player's inventory.
    public int inventoryIndex;
    
    // A description of the item.
    public string description;

    // How much the item costs to purchase.
    public int price;

    // Reliability; presently unused.
    public int reliability;
    
    /// <summary>
    /// Bit flags such as IsEquipped and ProvidesLight. Test them with &amp; and combine them with
    /// |.
    /// </summary>
    public ItemFlags flags;
    
    // Harnesses: The maximum number of tanks the can hold.
    public int maxNumTanks;
    
    // Harnesses: The maximum number of d-rings allowed on the harness.
    public int maxNumDRings;

    // Regulators: the chance of each tank leaking a bubble.
    public int bubbleChance;
    
    /// <summary>
    /// Regulators: set only by NewRegulator.
    /// </summary>
    public float consumptionPercent;

    // Tanks: The gas currently contained in the tank, or "Unfilled".
    public string gasName;
    
    // Tanks: the maximum pressure the tank can hold.
    public float internalCapacity;
    
    // Tanks: the maximum volume of gas the tank can hold.
    public float maxGasVolume;
    
    // Tanks: The current gas volume.
    public float gasVolume;
    
    // Tanks: The fraction of oxygen in the gas mixture.
    public float oxygen;
    
    // Tanks: The fractions of nitrogen in the gas mixture.
    public float nitrogen;
    
    // Tanks: The fraction of helium in the gas mixture.
    public float helium;
    
    // Lights: the illumination range of the light fixture.    
    public float lightRange;
    
    // Lights: the angle limit of the illumination.
    public float lightAngle;
    
    // Lights: the illumination available at the light fixture's center.
    public float lightIntensity;
    
    // Lights: the charge left in the light battery.
    public float lightBattery;
    
    // Lights: The maximum battery charge allowed for the light.
    public float lightMaxBattery;
    
    /// <summary>
    /// A parameterless constructor that leaves the item as ItemId.None with placeholder text.
    /// </summary>
    public Item() : this (ItemId.None, 0, "Undefined", "A bug of some sort.", 0, 0)
    {
    }

    public Item (
        ItemId type, 
        int    itemIndex,
        string name, 
        string description, 
        int    price, 
        int    reliability)
    {
        this.id        = type;
        this.itemIndex = itemIndex;
        this.name        = name;
        this.description = description;
        this.price       = price;
        this.reliability = reliability;
        // Non-tank items get an empty gasName rather than null.
        this.gasName     = string.Empty;
    }

    public static Item NewHarness (
        int    itemIndex, 
        string name, 
        string description, 
        int    price, 
        int    reliability,
        int    maxNumTanks,
        int    maxNumDRings)
    {
        return new Item (ItemId.Harness, itemIndex, name, description, price, reliability) {
            maxNumTanks = maxNumTanks,
            maxNumDRings = maxNumDRings
        };
    }

    public static Item NewRegulator (
        int    itemIndex, 
        string name, 
        string description, 
        int    price, 
        int    reliability,
        int    maxNumTanks,
        int    bubbleChance,
        float  consumptionPercent)
    {
        return new Item (ItemId.Regulator, itemIndex, name, description, price, reliability) {
            maxNumTanks = maxNumTanks,
            bubbleChance = bubbleChance,
            consumptionPercent = consumptionPercent
        };
    }

    /// <summary>
    /// For gases, itemIndex holds the index into the gas list, not the item list.
    /// </summary>
    public static Item NewGas (
        int    gasIndex, 
        string name, 
        string description, 
        int    price, 
        float  oxygen,
        float  nitrogen,
        float  helium)
    {
        return new Item (ItemId.Gas, gasIndex, name, description, price, 100) {
            oxygen = oxygen,
            nitrogen = nitrogen,
            helium = helium
        };
    }

    public static Item NewTank (
        int    itemIndex, 
        string name, 
        string description, 
        int    price, 
        int    reliability,
        float  internalCapacity,
        float  maxGasVolume)
    {
        var item = new Item (ItemId.Tank, itemIndex, name, description, price, reliability);
        item.gasName = "Unfilled";
        item.internalCapacity = internalCapacity;
        item.gasVolume = 0;
        item.maxGasVolume = maxGasVolume;
        return item;
    }

    public static Item NewAccessory (
        int       itemIndex, 
        string    name, 
        string    description, 
        int       price, 
        int       reliability,
        ItemFlags flags)
    {
        return new Item (ItemId.Accessory, itemIndex, name, description, price, reliability) {
            flags = flags
        };
    }

    public static Item NewLight (
        int    itemIndex, 
        string name, 
        string description, 
        int    price, 
        int    reliability,
        float  range,
        float  angle,
        float  intensity,
        float  maxBattery)
    {
        // Lights are accessories marked with ProvidesLight. lightBattery starts at 0 and is not
        // filled to lightMaxBattery here.
        return new Item (ItemId.Accessory, itemIndex, name, description, price, reliability) {
            flags = ItemFlags.ProvidesLight,
            lightRange = range, 
            lightAngle = angle,
            lightIntensity = intensity,
            lightMaxBattery = maxBattery
        };
    }

    /// <summary>
    /// Copies every field except inventoryIndex, so the target keeps its own inventory slot.
    /// </summary>
    public void Copy (Item source)
    {
        name                 = source.name;
        id                   = source.id;
        itemIndex            = source.itemIndex;
        description          = source.description;
        price                = source.price;
        reliability          = source.reliability;
        flags                = source.flags;
        maxNumTanks          = source.maxNumTanks;
        maxNumDRings         = source.maxNumDRings;
        bubbleChance         = source.bubbleChance;
        consumptionPercent   = source.consumptionPercent;
        gasName              = source.gasName;
        internalCapacity     = source.internalCapacity;
        maxGasVolume         = source.maxGasVolume;
        gasVolume            = source.gasVolume;
        oxygen               = source.oxygen;
        helium               = source.helium;
        nitrogen             = source.nitrogen;
        lightRange           = source.lightRange;
        lightAngle           = source.lightAngle;
        lightIntensity       = source.lightIntensity;
        lightBattery         = source.lightBattery;
        lightMaxBattery      = source.lightMaxBattery;
    }
}
