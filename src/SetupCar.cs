/*
 * Holds one car's customisation and ownership state, loads it from PlayerPrefs under keys prefixed
 * with carName, and applies it to the car's part prefabs and to the physical car's WheelDrive_HN.
 * initCar must run first: it reads every saved value, registers with CarHolderManager, fetches
 * physicalCar and enables the chosen parts, and most later methods rely on that. Later edits
 * follow one pattern: set or change methods preview a value on materials or on the wheel drive,
 * save methods write PlayerPrefs and refresh the previous* snapshot, and reset methods restore
 * that snapshot or hand the work to WheelDrive_HN.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetupCar : MonoBehaviour
{
    //body properties
    public string carName;
    public string displayName;
    /// <summary>
    /// Set by initCar and used to fetch the physical car from CarHolderManager.
    /// </summary>
    public int index;
    /// <summary>
    /// For each array, enablePart activates at most one entry and deactivates the rest; null
    /// entries are skipped.
    /// </summary>
    public Transform[] bodyPrefabs;
    public Transform[] interiorPrefabs;
    public Transform[] wheelPrefabs;
    public Transform[] glassPrefabs;
    public Transform[] brakeLightsPrefabs;
    public Transform[] lightPrefabs;
    public Transform[] brakePrefabs;
    /// <summary>
    /// Slots in Renderer.materials: the body slot on the body prefab and the windows slot on the
    /// glass prefab.
    /// </summary>
    public int bodyMaterialIndex = 0, matteMaterialIndex = 1, windowsMaterialIndex = 2, brakeLightsMaterialIndex = 3;

    public Material brakeLightsOffMaterial, brakeLightsOnMaterial;
    public bool flaresOnBrakeLights;

    //rim properties
    public int stockRimIndex;
    public Color stockRimColor;
    public float stockRimGloss, stockRimMetallic;

    //suspension properties
    public float naturalFrequency;
    public float dampingRatio;

    //body appearance
    public Color bodyColor, previousBodyColor;
    public float bodyColorGloss, bodyColorMetallic;
    public float previousBodyColorGloss, previousBodyColorMetallic;
    public int bodyIndex, interiorIndex;

    //rim appearance
    public int previousRimIndex, rimIndex, previewRimIndex;
    public Color previewColor, rimColor, previousRimColor;
    public float rimColorGloss, rimColorMetallic;
    public float previousRimColorGloss, previousRimColorMetallic;

    //performance parts
    public int suspensionIndex, lightIndex, brakeIndex, glassIndex, brakeLightsIndex;
    public int bodyColorIndex, interiorColorIndex, partsColorIndex, engineUpgradeLevel, topSpeedUpgradeLevel, torqueUpgradeLevel, accelerationUpgradeLevel, brakeUpgradeLevel;
    public bool isActive = true;

    //Sales and Upgrading
    public int defaultPrice, currentPrice;
    public bool purchased = false, sold = false;

    //drive type
    public float frontRideHeight, rearRideHeight;
    public float frontTireWidth, frontTirePos, rearTireWidth, rearTirePos;
    public float frontWheelSize, rearWheelSize;
  
    /// <summary>
    /// Stored as its int value; initCar treats a stored value of -1 as "nothing saved" and takes
    /// the physical car's own setting instead.
    /// </summary>
    public DriveType_HN driveType;

    public float maxSteeringAngle;

    //glass properties
    public float glassOpacity;

    //physical car
    public Transform physicalCar;


    // Use this for initialization
    void Awake()
    {
    }

    private void Start()
    {

    }

    /// <summary>
    /// Loads every saved value, falling back to the defaults shown for keys that have never been
    /// written (for example, a white body with gloss 0.92). It then copies the values into fields,
    /// settles the rim, binds to the physical car and enables the parts. The rim values must be
    /// settled before enablePart runs, because enablePart reads rimIndex and rimColor.
    /// </summary>
    public void initCar(int index)
    {
        //appearance
        float bodyColorR = PlayerPrefs.GetFloat(carName + "_BodyColorR", 1.00f);
        float bodyColorG = PlayerPrefs.GetFloat(carName + "_BodyColorG", 1.00f);
        float bodyColorB    = PlayerPrefs.GetFloat(carName + "_BodyColorB", 1.00f);
        float savedBodyColorGloss = PlayerPrefs.GetFloat(carName + "_BodyColorGloss", 0.92f);
        float savedBodyColorMetallic = PlayerPrefs.GetFloat(carName + "_BodyColorMetallic", 0.00f);
        int savedBodyIndex = PlayerPrefs.GetInt(carName + "_BodyIndex", 0);
        int savedInteriorIndex = PlayerPrefs.GetInt(carName + "_InteriorIndex", 0);
        // A default of -1 means no rim has been saved, which triggers the stock-rim branch below.
        int savedRimIndex = PlayerPrefs.GetInt(carName + "_RimIndex", -1);
        // The rim colour keys end with the rim index, so each rim keeps its own colour. The gloss
        // and metallic keys have no index, so all rims share them.
        float rimColorR = PlayerPrefs.GetFloat(carName + "_RimColorR_" + savedRimIndex.ToString(), 0.6f);
        float rimColorG = PlayerPrefs.GetFloat(carName + "_RimColorG_" + savedRimIndex.ToString(), 0.6f);
        float rimColorB = PlayerPrefs.GetFloat(carName + "_RimColorB_" + savedRimIndex.ToString(), 0.65f);
        float savedRimColorGloss = PlayerPrefs.GetFloat(carName + "_RimColorGloss", 0.9f);
        float savedRimColorMetallic = PlayerPrefs.GetFloat(carName + "_RimColorMetallic", 0.00f);
        int savedSuspensionIndex = PlayerPrefs.GetInt(carName + "_SuspensionIndex", 0);
        int savedLightIndex = PlayerPrefs.GetInt(carName + "_LightIndex", 0);
        // The default of -1 makes enablePart deactivate every brake prefab.
        int savedBrakeIndex = PlayerPrefs.GetInt(carName + "_BrakeIndex", -1);
        int savedGlassIndex = PlayerPrefs.GetInt(carName + "_GlassIndex", 0);
        int savedBrakeLightsIndex = PlayerPrefs.GetInt(carName + "_BrakeLightsIndex", 0);
        int savedBodyColorIndex = PlayerPrefs.GetInt(carName + "_BodyColorIndex", 0);
        int savedInteriorColorIndex = PlayerPrefs.GetInt(carName + "_InteriorColorIndex", 0);
        int savedPartsColorIndex = PlayerPrefs.GetInt(carName + "_PartsColorIndex", 0);
        int savedEngineUpgradeLevel = PlayerPrefs.GetInt(carName + "_EngineUpgradeLevel", 0);
        int savedTorqueUpgradeLevel = PlayerPrefs.GetInt(carName + "_TorqueUpgradeLevel", 0);
        int savedTopSpeedUpgradeLevel = PlayerPrefs.GetInt(carName + "_TopSpeedUpgradeLevel", 0);
        int savedAccelerationUpgradeLevel = PlayerPrefs.GetInt(carName + "_AccelerationUpgradeLevel", 0);
        int savedBrakeUpgradeLevel = PlayerPrefs.GetInt(carName + "_BrakeUpgradeLevel", 0);
        float savedNaturalFrequency = PlayerPrefs.GetFloat(carName + "_NaturalFrequency", 10);
        float savedDampingRatio = PlayerPrefs.GetFloat(carName + "_DampingRatio", 0.7f);
        int isPurchased = PlayerPrefs.GetInt(carName + "_Purchased", 0);
        int isSold = PlayerPrefs.GetInt(carName + "_Sold", 0);
        int savedCurrentPrice = PlayerPrefs.GetInt(carName + "_CurrentPrice", 0);
        float savedFrontRideHeight = PlayerPrefs.GetFloat(carName + "_FrontRideHeight", 0.06f);
        float savedRearRideHeight = PlayerPrefs.GetFloat(carName + "_RearRideHeight", 0.06f);
        float savedFrontTireWidth = PlayerPrefs.GetFloat(carName + "_FrontTireWidth", 1f);
        float savedFrontTirePos = PlayerPrefs.GetFloat(carName + "_FrontTirePos", -99f);
        float savedRearTireWidth = PlayerPrefs.GetFloat(carName + "_RearTireWidth", 1f);
        float savedRearTirePos = PlayerPrefs.GetFloat(carName + "_RearTirePos", -99f);
        float savedFrontWheelSize = PlayerPrefs.GetFloat(carName + "_FrontWheelSize", 1f);
        float savedRearWheelSize = PlayerPrefs.GetFloat(carName + "_RearWheelSize", 1f);
        // The default of -1 leaves the drive type to the physical car; see the check further down.
        int savedDriveType = PlayerPrefs.GetInt(carName + "_DriveType", -1);
        float savedGlassOpacity = PlayerPrefs.GetFloat(carName + "_GlassOpacity", 0.25f);
        float savedMaxSteeringAngle = PlayerPrefs.GetFloat(carName + "_MaxSteeringAngle", 30);
        
      
        this.index = index;
        frontRideHeight = savedFrontRideHeight;
        rearRideHeight = savedRearRideHeight;
        frontTireWidth = savedFrontTireWidth;
        frontTirePos = savedFrontTirePos;
        rearTireWidth = savedRearTireWidth;
        rearTirePos = savedRearTirePos;
        frontWheelSize = savedFrontWheelSize;
        rearWheelSize = savedRearWheelSize;
        bodyIndex = savedBodyIndex;
        interiorIndex = savedInteriorIndex;
        rimIndex = savedRimIndex;
        bodyColorGloss = savedBodyColorGloss;
        bodyColorMetallic = savedBodyColorMetallic;
        rimColorGloss = savedRimColorGloss;
        rimColorMetallic = savedRimColorMetallic;


        // First load: the stock rim and its colour are adopted and written out. rimIndex is set
        // before saveRimColor because that method builds its keys from rimIndex. The two save
        // calls also fill previousRimIndex and the previous rim colour, gloss and metallic.
        if (rimIndex == -1)
        {
            rimIndex = stockRimIndex;
            savedRimIndex = rimIndex;
            saveRims();
            rimColor = stockRimColor;
            rimColorGloss = stockRimGloss;
            rimColorMetallic = stockRimMetallic;
            saveRimColor();
        }
        else
        {
            // Snapshot the loaded rim so resetRimColor has a target before the first save.
            rimColor = new Color(rimColorR, rimColorG, rimColorB);
            previousRimColor = rimColor;
            previousRimColorGloss = rimColorGloss;
            previousRimColorMetallic = rimColorMetallic;
        }
        suspensionIndex = savedSuspensionIndex;
        lightIndex = savedLightIndex;
        brakeIndex = savedBrakeIndex;
        glassIndex = savedGlassIndex;
        brakeLightsIndex = savedBrakeLightsIndex;
        bodyColorIndex = savedBodyColorIndex;
        interiorColorIndex = savedInteriorColorIndex;
        partsColorIndex = savedPartsColorIndex;

        //car parts' upgrade levels
        engineUpgradeLevel = savedEngineUpgradeLevel;
        torqueUpgradeLevel = savedTorqueUpgradeLevel;
        topSpeedUpgradeLevel = savedTopSpeedUpgradeLevel;
        accelerationUpgradeLevel = savedAccelerationUpgradeLevel;
        brakeUpgradeLevel = savedBrakeUpgradeLevel;




        //suspension
        naturalFrequency = savedNaturalFrequency;
        dampingRatio = savedDampingRatio;

        //steering
        maxSteeringAngle = savedMaxSteeringAngle;

        // Only a stored 1 counts as true; any other value reads as false.
        purchased = isPurchased == 1 ? true : false;
        sold = isSold == 1 ? true : false;

        currentPrice = savedCurrentPrice;

        // Registration happens before getCar, which looks the physical car up by the index
        // assigned above.
        CarHolderManager.ins.addSetupCar(this);

        physicalCar = CarHolderManager.ins.getCar(this.index);

        // A saved drive type is pushed onto the wheel drive. Otherwise the car's own type is
        // copied in but not saved, so the -1 default stays in PlayerPrefs.
        if (savedDriveType > -1)
        {
            driveType = (DriveType_HN)savedDriveType;
            physicalCar.GetComponent<WheelDrive_HN>().driveType = driveType;
        }
        else
        {
            driveType = physicalCar.GetComponent<WheelDrive_HN>().driveType;
        }

        // Wheels always use entry 0; the chosen rim is applied inside enablePart through the
        // WheelGroup branch.
        enablePart(bodyPrefabs, savedBodyIndex);
        enablePart(interiorPrefabs, savedInteriorIndex);
        enablePart(wheelPrefabs, 0);
        enablePart(lightPrefabs, savedLightIndex);
        enablePart(brakePrefabs, savedBrakeIndex);
        enablePart(glassPrefabs, savedGlassIndex);

        // An owned car gets its saved colour and a fresh snapshot. An unowned car keeps the colour
        // already on its body material, and saveBodyColor stores it and snapshots it; the saved
        // gloss and metallic are not applied to the material in that case.
        if (purchased)
        {
            bodyColor = new Color(bodyColorR, bodyColorG, bodyColorB, 1f);
            setBodyColor(bodyColor);
            previousBodyColor = bodyColor;
            previousBodyColorGloss = bodyColorGloss;
            previousBodyColorMetallic = bodyColorMetallic;
        }
        else
        {
            bodyColor = bodyPrefabs[bodyIndex].GetComponent<Renderer>().materials[bodyMaterialIndex].GetColor("_Color");
            saveBodyColor();
        }

        // Uses glassIndex, which is assigned further up, to pick the glass prefab.
        glassOpacity = savedGlassOpacity;
        setGlassOpacity();




        // Car 0 is marked owned on load. This comes after the colour branch, so on the very first
        // load car 0 still takes the unowned path once.
        if (index == 0 && !purchased)
        {
            purchased = true;
            PlayerPrefs.SetInt(carName + "_Purchased", 1);
            PlayerPrefs.Save();
        }

        // In the garage, the physical car's child named "Cameras" is switched off.
        if (GarageManager.ins.isGarage)
        {
            physicalCar.Find("Cameras").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Loops over every entry: the one at partIndex is activated and all others are deactivated. A
    /// negative or out-of-range partIndex matches nothing, so every entry is switched off. For
    /// example, a brake index of -1 hides every brake prefab.
    /// </summary>
    private void enablePart(Transform[] parts, int partIndex)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            if (partIndex > -1 && i == partIndex)
            {
                if (parts[i] != null)
                {
                    parts[i].gameObject.SetActive(true);

                    // A parent named "WheelGroup" marks a wheel prefab; its grandparent carries
                    // the WheelDrive_HN that mounts it.
                    if (parts[i].parent.name.Equals("WheelGroup"))
                    {
                        parts[i].parent.parent.GetComponent<WheelDrive_HN>().setWheels(this, parts[i]);

                        // A non-negative rimIndex takes that rim from WheelContainer with
                        // rimColor. Otherwise the stock rim and stock colour are used, and the
                        // rimColor field is left as it is.
                        if (rimIndex >= 0)
                        {
                            // A name mismatch is only logged; the rim is still applied to the
                            // grandparent's wheel drive.
                            if (!transform.name.Equals(parts[i].parent.parent.name))
                            {
                                Debug.LogError("Wheel prefabs settings are wrong for: " + transform.name + ", using wrong wheel prefab which attached to: " + parts[i].parent.parent.name);
                            }
                            parts[i].parent.parent.GetComponent<WheelDrive_HN>().setWheelsFromContainer(this, WheelContainer.ins.getWheels(rimIndex));
                            setRimColor(rimColor, parts[i].parent.parent.GetComponent<WheelDrive_HN>().getWheelsParent());

                        }
                        else
                        {
                            if (!transform.name.Equals(parts[i].parent.parent.name))
                            {
                                Debug.LogError("Wheel prefabs settings are wrong for: " + transform.name + ", using wrong wheel prefab which attached to: " + parts[i].parent.parent.name);
                            }
                            //Default rims
                            parts[i].parent.parent.GetComponent<WheelDrive_HN>().setWheelsFromContainer(this, WheelContainer.ins.getWheels(stockRimIndex));
                            setRimColor(stockRimColor, parts[i].parent.parent.GetComponent<WheelDrive_HN>().getWheelsParent());
                        }
                    }
                }

            }
            else
            {
                if (parts[i] != null)
                {
                    // Null slots are ignored in both branches rather than throwing.
                    parts[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Undoes an unsaved body preview by restoring the values loaded or captured at the last
    /// saveBodyColor.
    /// </summary>
    public void resetBodyColor()
    {

        Renderer renderer = bodyPrefabs[bodyIndex].GetComponent<Renderer>();
        renderer.materials[bodyMaterialIndex].SetColor("_Color", previousBodyColor);
        // Both the map scale and the plain glossiness take the same gloss value, so the look holds
        // whether or not the material uses a smoothness map.
        renderer.materials[bodyMaterialIndex].SetFloat("_GlossMapScale", this.previousBodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Glossiness", this.previousBodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Metallic", this.previousBodyColorMetallic);

        bodyColor = previousBodyColor;
        bodyColorGloss = previousBodyColorGloss;
        bodyColorMetallic = previousBodyColorMetallic;

    }

    /// <summary>
    /// Previews a colour and writes nothing to PlayerPrefs. It reapplies the current gloss and
    /// metallic and sets bodyColor, so a later saveBodyColor stores this colour.
    /// </summary>
    public void setBodyColor(Color color)
    {
        Renderer renderer = bodyPrefabs[bodyIndex].GetComponent<Renderer>();
        renderer.materials[bodyMaterialIndex].SetColor("_Color", color);
        renderer.materials[bodyMaterialIndex].SetFloat("_GlossMapScale", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Glossiness", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Metallic", this.bodyColorMetallic);

        bodyColor = color;
    }

    /// <summary>
    /// Same as the Color overload, but reads the colour from a UI Image on the given transform, for
    /// example a swatch button.
    /// </summary>
    public void setBodyColor(Transform source)
    {
        Renderer renderer = bodyPrefabs[bodyIndex].GetComponent<Renderer>();
        renderer.materials[bodyMaterialIndex].SetColor("_Color", source.GetComponent<Image>().color);
        renderer.materials[bodyMaterialIndex].SetFloat("_GlossMapScale", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Glossiness", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Metallic", this.bodyColorMetallic);

        bodyColor = source.GetComponent<Image>().color;
    }

    /// <summary>
    /// Same effect as setBodyColor(Color).
    /// </summary>
    public void changeBodyColor(Color color)
    {
        Renderer renderer = bodyPrefabs[bodyIndex].GetComponent<Renderer>();
        renderer.materials[bodyMaterialIndex].SetColor("_Color", color);
        renderer.materials[bodyMaterialIndex].SetFloat("_GlossMapScale", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Glossiness", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Metallic", this.bodyColorMetallic);

        bodyColor = color;
    }

    /// <summary>
    /// Applies only the current gloss and metallic fields and leaves the colour as it is. Callers
    /// set those fields first.
    /// </summary>
    public void setBodyGlossinessAndMetallic()
    {
        Renderer renderer = bodyPrefabs[bodyIndex].GetComponent<Renderer>();
        renderer.materials[bodyMaterialIndex].SetFloat("_GlossMapScale", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Glossiness", this.bodyColorGloss);
        renderer.materials[bodyMaterialIndex].SetFloat("_Metallic", this.bodyColorMetallic);
    }

    /// <summary>
    /// Stores r, g and b only; alpha is not saved, and initCar rebuilds the colour with alpha 1.
    /// The snapshot taken here becomes the target of resetBodyColor.
    /// </summary>
    public void saveBodyColor()
    {
        PlayerPrefs.SetFloat(carName + "_BodyColorR", this.bodyColor.r);
        PlayerPrefs.SetFloat(carName + "_BodyColorG", this.bodyColor.g);
        PlayerPrefs.SetFloat(carName + "_BodyColorB", this.bodyColor.b);
        PlayerPrefs.Save();

        previousBodyColor = this.bodyColor;

        PlayerPrefs.SetFloat(carName + "_BodyColorGloss", this.bodyColorGloss);
        PlayerPrefs.SetFloat(carName + "_BodyColorMetallic", this.bodyColorMetallic);
        PlayerPrefs.Save();

        previousBodyColorGloss = this.bodyColorGloss;
        previousBodyColorMetallic = this.bodyColorMetallic;
    }

    /// <summary>
    /// previousRimIndex is updated along with the stored rim index.
    /// </summary>
    public void saveRims()
    {
        PlayerPrefs.SetInt(carName + "_RimIndex", this.rimIndex);
        PlayerPrefs.Save();
        previousRimIndex = this.rimIndex;
    }

    /// <summary>
    /// The colour is stored under the current rimIndex, so rimIndex must already name the new rim.
    /// Gloss and metallic go to keys shared by all rims.
    /// </summary>
    public void saveRimColor()
    {
        PlayerPrefs.SetFloat(carName + "_RimColorR_" + rimIndex.ToString(), this.rimColor.r);
        PlayerPrefs.SetFloat(carName + "_RimColorG_" + rimIndex.ToString(), this.rimColor.g);
        PlayerPrefs.SetFloat(carName + "_RimColorB_" + rimIndex.ToString(), this.rimColor.b);
        PlayerPrefs.Save();
        previousRimColor = this.rimColor;

        PlayerPrefs.SetFloat(carName + "_RimColorGloss", this.rimColorGloss);
        PlayerPrefs.SetFloat(carName + "_RimColorMetallic", this.rimColorMetallic);
        PlayerPrefs.Save();

        previousRimColorGloss = this.rimColorGloss;
        previousRimColorMetallic = this.rimColorMetallic;
    }

    /// <summary>
    /// Returns silently when no wheels parent is given. Each rim part's rim slot takes the colour
    /// and the current gloss and metallic, and its disc slot is forced to white. Only previewColor
    /// records the colour; rimColor must be set separately before saveRimColor.
    /// </summary>
    public void setRimColor(Color color, Transform wheelsParent)
    {
        if (wheelsParent == null)
        {
            return;
        }

        CarPart carPart = wheelsParent.GetComponent<CarPart>();
        foreach (Transform t in carPart.getParts())
        {
            Renderer renderer = t.GetComponent<Renderer>();
            renderer.materials[carPart.rimMaterialIndex].SetColor("_Color", color);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_GlossMapScale", this.rimColorGloss);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_Glossiness", this.rimColorGloss);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_Metallic", this.rimColorMetallic);

            renderer.materials[carPart.discMaterialIndex].SetColor("_Color", Color.white);
        }
        previewColor = color;
    }

    /// <summary>
    /// Restores the rim as it was loaded or at the last saveRimColor, looking the wheels up
    /// through the holder rather than physicalCar.
    /// </summary>
    public void resetRimColor()
    {


        // Unlike setRimColor, there is no null check here, so the wheel drive must already have a
        // wheels parent.
        CarPart carPart = CarHolderManager.ins.getCar(index).GetComponent<WheelDrive_HN>().getWheelsParent().GetComponent<CarPart>();
        foreach (Transform t in carPart.getParts())
        {
            Renderer renderer = t.GetComponent<Renderer>();
            renderer.materials[carPart.rimMaterialIndex].SetColor("_Color", previousRimColor);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_GlossMapScale", this.previousRimColorGloss);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_Glossiness", this.previousRimColorGloss);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_Metallic", this.previousRimColorMetallic);

            // Disc slots are reset to white, matching setRimColor.
            renderer.materials[carPart.discMaterialIndex].SetColor("_Color", Color.white);
        }

        rimColor = previousRimColor;
        rimColorGloss = previousRimColorGloss;
        rimColorMetallic = previousRimColorMetallic;
    }

    /// <summary>
    /// Applies the current rim gloss and metallic fields to every rim part without changing the
    /// colour. Like resetRimColor, it expects a wheels parent to exist.
    /// </summary>
    public void setRimGlossinessAndMetallic()
    {
        CarPart carPart = CarHolderManager.ins.getCar(index).GetComponent<WheelDrive_HN>().getWheelsParent().GetComponent<CarPart>();
        foreach (Transform t in carPart.getParts())
        {
            Renderer renderer = t.GetComponent<Renderer>();
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_GlossMapScale", this.rimColorGloss);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_Glossiness", this.rimColorGloss);
            renderer.materials[carPart.rimMaterialIndex].SetFloat("_Metallic", this.rimColorMetallic);

            renderer.materials[carPart.discMaterialIndex].SetColor("_Color", Color.white);
        }
    }

    /// <summary>
    /// The window tint is a fixed dark colour; only the alpha comes from glassOpacity.
    /// </summary>
    public void setGlassOpacity()
    {
        glassPrefabs[glassIndex].GetComponent<Renderer>().materials[windowsMaterialIndex].SetColor("_Color", new Color(0.01f, 0.02f, 0.010f, this.glassOpacity));
    }

    /// <summary>
    /// Previews an alpha without changing glassOpacity or PlayerPrefs.
    /// </summary>
    public void setGlassOpacity(float val)
    {
        glassPrefabs[glassIndex].GetComponent<Renderer>().materials[windowsMaterialIndex].SetColor("_Color", new Color(0.01f, 0.02f, 0.010f, val));
    }

    /// <summary>
    /// Persists the value and makes it the current opacity. It does not repaint the glass, so a
    /// preview call is expected beforehand.
    /// </summary>
    public void saveGlassOpacity(float value)
    {
        PlayerPrefs.SetFloat(carName + "_GlassOpacity", value);
        PlayerPrefs.Save();

        glassOpacity = value;

    }

    /// <summary>
    /// Previews through the wheel drive only; saveRideHeight persists the value.
    /// </summary>
    public void setFrontRideHeight(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setFrontRideHeight(val);
    }

    public void setRearRideHeight(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setRearRideHeight(val);
    }

    public void saveRideHeight(float front, float rear)
    {
        PlayerPrefs.SetFloat(carName + "_FrontRideHeight", front);
        PlayerPrefs.SetFloat(carName + "_RearRideHeight", rear);
        PlayerPrefs.Save();

        frontRideHeight = front;
        rearRideHeight = rear;
    }

    /// <summary>
    /// WheelDrive_HN receives this instance so it can read the stored values back.
    /// </summary>
    public void resetRideHeight()
    {
        physicalCar.GetComponent<WheelDrive_HN>().resetRideHeight(this);
    }

    /// <summary>
    /// The tire width and position setters only preview; saveTireWidth persists all four values
    /// together.
    /// </summary>
    public void setFrontTireWidth(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setFrontTireWidth(val);
    }

    public void setRearTireWidth(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setRearTireWidth(val);
    }

    public void setFrontTirePosition(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setFrontTirePosition(val);
    }

    public void setRearTirePosition(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setRearTirePosition(val);
    }

    /// <summary>
    /// Writes the four values and fields, then has the wheel drive rebuild its wheel parameters
    /// from them.
    /// </summary>
    public void saveTireWidth(float frontWidth, float frontPos, float rearWidth, float rearPos)
    {
        PlayerPrefs.SetFloat(carName + "_FrontTireWidth", frontWidth);
        PlayerPrefs.SetFloat(carName + "_FrontTirePos", frontPos);
        PlayerPrefs.SetFloat(carName + "_RearTireWidth", rearWidth);
        PlayerPrefs.SetFloat(carName + "_RearTirePos", rearPos);
        PlayerPrefs.Save();

        frontTireWidth = frontWidth;
        frontTirePos = frontPos;
        rearTireWidth = rearWidth;
        rearTirePos = rearPos;

        physicalCar.GetComponent<WheelDrive_HN>().updateWheelParameters();

    }

    public void resetTireWidth()
    {
        physicalCar.GetComponent<WheelDrive_HN>().resetTireWidthAndPosition(this);
    }

    /// <summary>
    /// The wheel size setters only preview; saveWheelSize persists them.
    /// </summary>
    public void setFrontWheelSize(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setFrontWheelSize(val);
    }

    public void setRearWheelSize(float val)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setRearWheelSize(val);
    }

    /// <summary>
    /// After storing the sizes, reads the ride heights the wheel drive now holds and saves those
    /// too, so the stored ride heights match the resized wheels. Only then are the wheel parameters
    /// updated.
    /// </summary>
    public void saveWheelSize(float front, float rear)
    {
        PlayerPrefs.SetFloat(carName + "_FrontWheelSize", front);
        PlayerPrefs.SetFloat(carName + "_RearWheelSize", rear);
        PlayerPrefs.Save();

        frontWheelSize = front;
        rearWheelSize = rear;

        float frontRideHeight = physicalCar.GetComponent<WheelDrive_HN>().getFrontRideHeight();
        float rearRideHeight = physicalCar.GetComponent<WheelDrive_HN>().getRearRideHeight();
        saveRideHeight(frontRideHeight, rearRideHeight);

        physicalCar.GetComponent<WheelDrive_HN>().updateWheelParameters();


    }

    public void resetWheelSize()
    {
        physicalCar.GetComponent<WheelDrive_HN>().resetWheelSize(this);
    }

    /// <summary>
    /// The preview goes through WheelDrive_HN, while saveDampingRatio writes to EasySuspension_HN.
    /// </summary>
    public void setDampingRatio(float value)
    {
        physicalCar.GetComponent<WheelDrive_HN>().setDampingRatio(value);
    }

    /// <summary>
    /// Stores the ratio and writes it straight onto the physical car's EasySuspension_HN.
    /// </summary>
    public void saveDampingRatio(float value)
    {
        PlayerPrefs.SetFloat(carName + "_DampingRatio", value);
        PlayerPrefs.Save();

        dampingRatio = value;
        physicalCar.GetComponent<EasySuspension_HN>().dampingRatio = dampingRatio;

    }

    public void resetDampingRatio()
    {
        physicalCar.GetComponent<WheelDrive_HN>().resetDampingRatio(this);
    }

    /// <summary>
    /// Stores the angle and writes it to the wheel drive's maxAngle right away.
    /// </summary>
    public void saveMaxSteeringAngle(float value)
    {
        PlayerPrefs.SetFloat(carName + "_MaxSteeringAngle", value);
        PlayerPrefs.Save();

        maxSteeringAngle = value;
        physicalCar.GetComponent<WheelDrive_HN>().maxAngle = maxSteeringAngle;
    }

    public void resetMaxSteeringAngle()
    {
        physicalCar.GetComponent<WheelDrive_HN>().resetMaxSteeringAngle(this);
    }

    /// <summary>
    /// Each call raises the level by one and saves it. There is no upper limit here, so callers
    /// bound the level.
    /// </summary>
    public void upgradeEngine()
    {
        engineUpgradeLevel++;
        PlayerPrefs.SetInt(carName + "_EngineUpgradeLevel", engineUpgradeLevel);
        PlayerPrefs.Save();
    }

    public void upgradeAcceleration()
    {
        accelerationUpgradeLevel++;
        PlayerPrefs.SetInt(carName + "_AccelerationUpgradeLevel", accelerationUpgradeLevel);
        PlayerPrefs.Save();
    }

    public void upgradeBrakes()
    {
        brakeUpgradeLevel++;
        PlayerPrefs.SetInt(carName + "_BrakeUpgradeLevel", brakeUpgradeLevel);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sets the type on the physical car and stores its int value, which initCar reapplies because
    /// it is above -1.
    /// </summary>
    public void saveDriveType(DriveType_HN dt)
    {
        driveType = dt;
        physicalCar.GetComponent<WheelDrive_HN>().driveType = driveType;
        PlayerPrefs.SetInt(carName + "_DriveType", (int)driveType);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only the purchased flag changes; sold and the prices are left as they are.
    /// </summary>
    public void purchase()
    {
        purchased = true;
        PlayerPrefs.SetInt(carName + "_Purchased", 1);
        PlayerPrefs.Save();
    }

}
