/*
 * Simulates a four-wheel car on Unity WheelColliders. Each Update turns player or AI input into
 * motor and brake torque, scales it by the SetupCar upgrade levels and the stored drive mode, caps
 * it by gear and top speed, and applies it to the wheels. Later steps fake suspension squat, dive
 * and float, drive the engine sounds, dashboard and exhaust, and shift gears through one coroutine
 * guarded by changingGear. Wheels are indexed 0 and 1 at the front and 2 and 3 at the rear, and
 * speed is computed inside updateInput for the steps after it. Garage mode freezes input and skips
 * sound and gears, while triggers and collisions award coins, spawn road tiles or fail the level.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Monetization;
using Facebook.Unity;

/// <summary>
/// Sits on the car root next to a Rigidbody and an EasySuspension_HN component. It finds children
/// named ReverseLights, DashBoard and ExhaustSmoke by name. Most methods need activeCar to be set
/// and a wheel array of at least four colliders before they run.
/// </summary>
public class WheelDrive_HN : MonoBehaviour
{
    public float accelerationSeconds;
    // Variables used to set up car parameters
    [Tooltip("Top speed of the vehicle.")]
    public int topSpeed = 200;
    /// <summary>
    /// Compared with the signed currentSpeed, which is negative when rolling backwards. With -20,
    /// torque is cut once the car reverses faster than 20 km/h.
    /// </summary>
    [Tooltip("Top reverse speed of the vehicle.")]
    public int topReverseSpeed = -20;
    /// <summary>
    /// Multiplies torque only while currentSpeed is below 100. getUpgradedAcceleration raises it by
    /// 20% per acceleration level.
    /// </summary>
    [Tooltip("Acceleration")]
    public float acceleration = 1f;
    [Tooltip("Maximum steering angle of the wheels")]
    public float maxAngle = 30f;
    /// <summary>
    /// Base of getUpgradedEngineForTorque. Each frame torque equals currentAcceleration, which
    /// ranges from -1 to 1, times the upgraded value.
    /// </summary>
    [Tooltip("Maximum torque applied to the driving wheels")]
    public float maxTorque = 300f;
    /// <summary>
    /// Base of getUpgradedBrakes, raised by 30% per brake level. At level 2 the default becomes
    /// 30000 * 1.6 = 48000, the value that brake eases towards while braking.
    /// </summary>
    [Tooltip("Maximum brake torque applied to the driving wheels")]
    public float brakeTorque = 30000f;
    /// <summary>
    /// Scaled by the engine level in getHPUpgradeAmount, which reports the added amount.
    /// </summary>
    [Tooltip("Engine horse power")]
    public float HP = 200f;
    [Tooltip("If you need the visual wheels to be attached automatically, drag the wheel shape here.")]
    public GameObject wheelShape;

    /// <summary>
    /// Passed every frame to ConfigureVehicleSubsteps on wheel 0. Unity applies that setting to all
    /// wheel colliders on the same rigidbody.
    /// </summary>
    [Tooltip("The vehicle's speed when the physics engine can use different amount of sub-steps (in m/s).")]
    public float criticalSpeed = 5f;
    /// <summary>
    /// Passed as the sub-step count used below criticalSpeed. stepsAbove is the count used above
    /// it.
    /// </summary>
    [Tooltip("Simulation sub-steps when the speed is above critical.")]
    public int stepsBelow = 5;
    [Tooltip("Simulation sub-steps when the speed is below critical.")]
    public int stepsAbove = 1;

    /// <summary>
    /// Chooses which axle gets full torque in updateWheels and where setCOM places the centre of
    /// mass.
    /// </summary>
    [Tooltip("The vehicle's drive type: rear-wheels drive, front-wheels drive or all-wheels drive.")]
    public DriveType_HN driveType;

    /// <summary>
    /// The engine sources take a pitch between the minimum and maximum pitch, set by engineRPM /
    /// maxEngineRPM. At 3500 of 7000 RPM the defaults give 0.75 + 0.5 * 1.0 = 1.25.
    /// </summary>
    [Range(0.25f, 1.0f)]
    public float minEngineSoundPitch = 0.75f; // Pitch at idle
    [Range(1.0f, 2f)]
    public float maxEngineSoundPitch = 1.75f; // Pitch at maxRPM
    [Range(0.0f, 1.0f)]
    public float minEngineSoundVolume = 0.05f; // Volume at idle
    [Range(0.0f, 1.0f)]
    public float maxEngineSoundVolume = 0.85f; // Volume at maxRPM


    [Tooltip("Dradalin: Steering wheel pivot transform to visualize steering.")]
    public Transform steeringWheelPivot;
    /// <summary>
    /// When false, initWheels returns at once. Update then keeps calling it every frame until
    /// setWheels or setWheelsFromContainer fills m_Wheels.
    /// </summary>
    [Tooltip("Dradalin: Get the wheels from children or will be set from other script?")]
    public bool getWheelsFromChildren;
    /// <summary>
    /// Source of tire widths, positions, wheel sizes, ride heights, damping, steering angle,
    /// upgrade levels and brake-light objects. setWheelPositions reads it, so it must be assigned
    /// before wheels are initialised from children.
    /// </summary>
    SetupCar activeCar;

    /// <summary>
    /// Switches input to the AICar component. It also skips the dashboard, the steering wheel
    /// visual and trigger handling.
    /// </summary>
    [HideInInspector]
    public bool isAI;

    /// <summary>
    /// Index order carries meaning throughout: 0 and 1 are the front pair and 2 and 3 the rear
    /// pair. setFrontTirePosition mirrors 0 to +x and 1 to -x.
    /// </summary>
    WheelCollider[] m_Wheels;
    /// <summary>
    /// Read only for tire slip in tractionControl.
    /// </summary>
    WheelController[] m_WheelControllers;

    /// <summary>
    /// Ramps by gasInput * deltaTime each frame and is clamped to -1..1. It resets to 0 whenever
    /// gasInput is exactly zero, so torque builds up again from nothing after each release.
    /// </summary>
    float currentAcceleration; // value used to increase vehicle speed
    /// <summary>
    /// Signed whole km/h, truncated from currentSpeedF in limitTopSpeed. Negative means moving
    /// against the car's forward axis.
    /// </summary>
    int currentSpeed;
    float currentSpeedF;

    /// <summary>
    /// Rest spring targets that the squat, dive, float and reset code returns to.
    /// setWheelParameters forces both to 0.4.
    /// </summary>
    float realRearSuspensionTargetPosition;
    float realFrontSuspensionTargetPosition;

    /// <summary>
    /// Time.time at which simulateSuspension next applies a random float offset. Until then it only
    /// eases the springs back.
    /// </summary>
    float simulateSuspensionTime;

    /// <summary>
    /// Local positions of the first four wheels, captured by setWheelPositions. getWheelPositions
    /// puts a newly swapped wheel set in the same spots.
    /// </summary>
    Vector3[] wheelPositions;

    // upgrade effect variables
    float engineUpgradeFactor;
    /// <summary>
    /// These factors are rewritten by the getter methods on every call and carry nothing between
    /// calls. The engine level adds 0.1 per level, acceleration 0.2 and brakes 0.3.
    /// </summary>
    float accelerationUpgradeFactor;
    float torqueUpgradeFactor;
    float topSpeedUpgradeFactor;
    float brakeUpgradeFactor;

    /// <summary>
    /// Refreshed in limitTopSpeed every frame and passed to the dashboard as its scale maximum.
    /// </summary>
    float upgradedTopSpeed;
    /// <summary>
    /// Timing fields for performAccelerationTest, which measures 0 to 100 km/h.
    /// </summary>
    float testStartTime;
    float testEndTime;
    float testElapsedTime;
    bool testCompleted;

    // sound effects variables
    AudioSource engineStartSound;
    /// <summary>
    /// The sources built from these clips stay null until initSounds or startEngineCoroutine create
    /// them through AudioSourceManager. The sound methods check for null before using them.
    /// </summary>
    public AudioClip engineStartClip;

    internal AudioSource engineSoundOn;
    public AudioClip engineClipOn;

    AudioSource engineSoundOff;
    public AudioClip engineClipOff;

    AudioSource engineSoundIdle;
    public AudioClip engineClipIdle;

    AudioSource gearShiftingSound;
    public AudioClip[] gearShiftingClips;

    AudioSource crashSound;
    public AudioClip[] crashClips;

    AudioSource reversingSound;
    public AudioClip reversingClip;

    AudioSource windSound;
    public AudioClip windClip;

    AudioSource brakeSound;
    public AudioClip brakeClip;

    AudioSource NOSSound;
    public AudioClip NOSClip;

    AudioSource turboSound;
    public AudioClip turboClip;

    AudioSource turboBlowSound;
    /// <summary>
    /// showExhaustFlame picks one of these at random. It checks Length, so the array must not be
    /// null.
    /// </summary>
    public AudioClip[] turboBlowClips;

    public AudioClip skidClip;

    // engine characteristics variables
    public bool canControl = true;
    public bool runEngineAtAwake = true;
    public bool autoReverse = true;
    public bool automaticGear = true;
    public bool automaticClutch = true;
    public bool engineRunning = false;
    public bool semiAutomaticGear = false;
    bool canGoReverseNow = false;
    bool engineStarting = false;
    public AnimationCurve[] engineTorqueCurve;
    /// <summary>
    /// Speed in km/h that each gear leads up to: gear N reads index N - 1. getGearSpeed clamps the
    /// index to totalGears - 1, so the array needs at least totalGears entries.
    /// </summary>
    public float[] gearSpeed;

    public float maxEngineRPM = 7000;
    public float minEngineRPM = 1000;
    public int totalGears = 6;
    /// <summary>
    /// changeGearCoroutine waits this long minus 0.05 s per engine level. At level 2 the default
    /// becomes 0.35 - 0.1 = 0.25 s.
    /// </summary>
    [Range(0.0f, 0.5f)]
    public float gearShiftingDelay = 0.35f;

    public bool useNOS;
    public bool useTurbo;

    // internal control variables

    float fuelInput;
    /// <summary>
    /// Keyboard axis plus the mobile gas plus a 0.3 push, with no clamp. It can reach 1.3 or more,
    /// and that scales the acceleration ramp and the squat offset.
    /// </summary>
    float gasInput;
    /// <summary>
    /// Degrees, maxAngle times the axis, plus the mobile steering. tractionControl may bend it
    /// towards the travel direction before updateWheels copies it to the front wheels.
    /// </summary>
    float steeringInput;
    /// <summary>
    /// Brake torque written to every wheel. Wheel 0's brakeTorque then drives the brake lights and
    /// the brake sound.
    /// </summary>
    float brake;
    float torque; // power
    /// <summary>
    /// -1 is reverse, 0 neutral and 1..totalGears forward. Outside updateInput's mobile reverse
    /// shortcut, changes go through changeGearCoroutine.
    /// </summary>
    public int currentGear = 0;
    public int previousGear = 0;
    /// <summary>
    /// Set by changeGearCoroutine from its first synchronous step until the shift delay ends. The
    /// manual gear calls and the automatic logic skip new shifts while it is true.
    /// </summary>
    public bool changingGear = false;
    /// <summary>
    /// Set to -1 by negative keyboard gas or a reverse shift. Only a forward shift in
    /// changeGearCoroutine sets it back to 1.
    /// </summary>
    public int direction = 1;

    /// <summary>
    /// engineRPM eases towards rawEngineRPM at a Lerp factor of deltaTime each frame. rawEngineRPM
    /// is recomputed each frame in calculateEngineRPM.
    /// </summary>
    internal float engineRPM;
    internal float rawEngineRPM;
    float idleInput;

    Rigidbody carRigidbody;

    /// <summary>
    /// True while a delayed turn-off coroutine is pending, so releasing the brake over several
    /// frames starts only one.
    /// </summary>
    bool bTurnoffBrakeLightsCoroutine;
    bool brakeLightsOn;

    /// <summary>
    /// Cleared after LateUpdate sets the brake lights to their dim 0.2 emission on the first frame.
    /// </summary>
    bool bFirstRender;
    DashBoard dashboard;
    bool bTraction;

    /// <summary>
    /// Read from PlayerPrefs "DriveMode", default 8. It sets the torque multiplier in updateInput
    /// and the steering-correction speed in tractionControl.
    /// </summary>
    float driveMode;

    Text speedDialText;
    Transform spawnPoint;

    /// <summary>
    /// Allocated here because setWheels can be called by other scripts before Start runs.
    /// </summary>
    void Awake()
    {
        wheelPositions = new Vector3[4];
    }

    void Start()
    {
        // Throws if no object named SpawnPoint exists in the scene.
        spawnPoint = GameObject.Find("SpawnPoint").transform;
        init();
    }

    /// <summary>
    /// Resets per-run flags and caches the rigidbody, the dashboard and the optional speed dial
    /// text. Calling it again re-reads the drive mode and hides the reverse lights.
    /// </summary>
    public void init()
    {
        brakeLightsOn = false;
        bTraction = false;
        bFirstRender = true;
        initWheels();
        currentAcceleration = 0f;
        simulateSuspensionTime = 0f;

        bTurnoffBrakeLightsCoroutine = false;

        currentGear = 0; // On start engine is off, so this is neutral
        transform.Find("ReverseLights").gameObject.SetActive(false);

        carRigidbody = transform.GetComponent<Rigidbody>();

        // get the dashboard
        dashboard = transform.Find("DashBoard").GetComponent<DashBoard>();

        driveMode = PlayerPrefs.GetFloat("DriveMode", 8f);

        // The speed dial is optional. speedDialText stays null without it, and updateEffects then
        // skips the text.
        if (GarageManager.ins.getCanvas().Find("CarControls") != null && GarageManager.ins.getCanvas().Find("CarControls").Find("SpeedDial") != null)
        {
            speedDialText = GarageManager.ins.getCanvas().Find("CarControls").Find("SpeedDial").Find("SpeedDialImage").Find("Text").GetComponent<Text>();
        }
    }

    public void setActiveCar(SetupCar car)
    {
        this.activeCar = car;
    }

    void firstRenderJobs()
    {
        setBrakeLightEmission(0.2f);
        bFirstRender = false;
    }
    /// <summary>
    /// Collects colliders and controllers from children in hierarchy order, which must follow the
    /// front-then-rear index convention. When a wheelShape prefab is set, a copy becomes the first
    /// child of each collider, which updateWheels treats as the visual wheel.
    /// </summary>
    void initWheels()
    {
        if (!getWheelsFromChildren)
        {
            return;
        }

        m_Wheels = GetComponentsInChildren<WheelCollider>();
        m_WheelControllers = GetComponentsInChildren<WheelController>();
        setWheelPositions();

        // Save suspension target positions
        realFrontSuspensionTargetPosition = m_Wheels[0].suspensionSpring.targetPosition;
        realRearSuspensionTargetPosition = m_Wheels[2].suspensionSpring.targetPosition;

        for (int i = 0; i < m_Wheels.Length; i++)
        {
            var wheel = m_Wheels[i];

            if (wheelShape != null)
            {
                var ws = Instantiate(wheelShape);
                ws.transform.parent = wheel.transform;
            }
        }
    }

    /// <summary>
    /// Needs at least four wheels and a non-null activeCar, otherwise indexing or the activeCar
    /// read throws.
    /// </summary>
    void setWheelPositions()
    {
        if (wheelPositions == null)
        {
            wheelPositions = new Vector3[4];
        }

        for (int i = 0; i < wheelPositions.Length; i++)
        {
            wheelPositions[i] = m_Wheels[i].transform.localPosition;
        }

        // A value of -99 or below marks "never stored". The X offsets of wheel 0 (front) and wheel
        // 2 (rear) become the defaults and are saved under keys prefixed with carName.
        if (activeCar.frontTirePos <= -99f)
        {
            // Only the x offsets are stored. setFrontTirePosition and setRearTirePosition later
            // place wheel 1 and wheel 3 at the negated value, so one number per axle describes
            // both sides.
            activeCar.frontTirePos = m_Wheels[0].transform.localPosition.x;
            activeCar.rearTirePos = m_Wheels[2].transform.localPosition.x;

            PlayerPrefs.SetFloat(activeCar.carName + "_FrontTirePos", activeCar.frontTirePos);
            PlayerPrefs.SetFloat(activeCar.carName + "_RearTirePos", activeCar.rearTirePos);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Copies the captured positions onto the current m_Wheels by index, so the new set must hold
    /// at least as many wheels as were captured.
    /// </summary>
    void getWheelPositions()
    {
        if (wheelPositions == null)
        {
            return;
        }

        for (int i = 0; i < wheelPositions.Length; i++)
        {
            m_Wheels[i].transform.localPosition = wheelPositions[i];
        }
    }

    /// <summary>
    /// Swaps in another wheel set from the container. If the incoming parent has the same name as
    /// the current one, the incoming copy is destroyed and nothing else changes. Otherwise the old
    /// parent is destroyed, and the new one is parented under WheelGroup, zeroed, activated, moved
    /// to the old positions and reconfigured from car.
    /// </summary>
    public void setWheelsFromContainer(SetupCar car, Transform wheelsParent)
    {
        if (wheelsParent == null)
        {
            return;
        }

        if (wheelsParent.name.Equals(m_Wheels[0].transform.parent.name))
        {
            Destroy(wheelsParent.gameObject);
            return;
        }

        this.activeCar = car;

        // Destroy takes effect at the end of the frame, and m_Wheels is replaced on the next
        // lines, so nothing reads the old set again.
        Destroy(m_Wheels[0].transform.parent.gameObject);
        wheelsParent.SetParent(transform.Find("WheelGroup"));
        m_Wheels = null;
        m_Wheels = wheelsParent.GetComponentsInChildren<WheelCollider>();
        m_WheelControllers = wheelsParent.GetComponentsInChildren<WheelController>();
        wheelsParent.localPosition = Vector3.zero;
        wheelsParent.localRotation = Quaternion.identity;
        wheelsParent.gameObject.SetActive(true);

        // Restores the previous set's positions first. setWheelParameters then overwrites the x
        // offsets from activeCar's tire positions.
        getWheelPositions();

        setWheelParameters();

        // Save suspension target positions
        realFrontSuspensionTargetPosition = m_Wheels[0].suspensionSpring.targetPosition;
        realRearSuspensionTargetPosition = m_Wheels[2].suspensionSpring.targetPosition;
    }

    public void nextWheelFromContainer()
    {
        // A null result from the container makes setWheelsFromContainer return without change.
        setWheelsFromContainer(activeCar, WheelContainer.ins.getNextWheel());
    }

    public void previousWheelFromContainer()
    {
        setWheelsFromContainer(activeCar, WheelContainer.ins.getPreviousWheel());
    }

    public void getWheelFromContainer(int index)
    {
        setWheelsFromContainer(activeCar, WheelContainer.ins.getWheels(index));
    }

    /// <summary>
    /// Adopts a caller-built collider array that must follow the front 0,1 and rear 2,3 order. It
    /// leaves m_WheelControllers as it was.
    /// </summary>
    public void setWheels(SetupCar car, WheelCollider[] wheels)
    {
        this.activeCar = car;
        m_Wheels = null;
        m_Wheels = wheels;

        setWheelPositions();

        setWheelParameters();

        // Save suspension target positions
        realFrontSuspensionTargetPosition = m_Wheels[0].suspensionSpring.targetPosition;
        realRearSuspensionTargetPosition = m_Wheels[2].suspensionSpring.targetPosition;
    }

    /// <summary>
    /// Same as the array overload, but it gathers both colliders and controllers from
    /// wheelsParent's children.
    /// </summary>
    public void setWheels(SetupCar car, Transform wheelsParent)
    {
        this.activeCar = car;
        m_Wheels = null;
        m_Wheels = wheelsParent.GetComponentsInChildren<WheelCollider>();
        m_WheelControllers = wheelsParent.GetComponentsInChildren<WheelController>();

        setWheelPositions();

        setWheelParameters();

        // Save suspension target positions
        realFrontSuspensionTargetPosition = m_Wheels[0].suspensionSpring.targetPosition;
        realRearSuspensionTargetPosition = m_Wheels[2].suspensionSpring.targetPosition;
    }

    public WheelCollider[] getWheels()
    {
        return m_Wheels;
    }

    /// <summary>
    /// All wheels are assumed to share wheel 0's parent. setWheelsFromContainer compares names
    /// against it.
    /// </summary>
    public Transform getWheelsParent()
    {
        return (m_Wheels[0].transform.parent);
    }

    public WheelController[] getWheelControllers()
    {
        return m_WheelControllers;
    }

    /// <summary>
    /// Takes the child renderer with the largest bounds depth as the tire and sets the radius to
    /// its half-height divided by the car's y scale. A tire 0.68 tall on a car of scale 1 gives
    /// 0.34.
    /// </summary>
    void setWheelColliderRadius(WheelCollider wheel)
    {
        var wheelBounds = new Bounds();
        foreach (var renderer in wheel.transform.GetComponentsInChildren<Renderer>())
        {
            // Leaves out any renderer on the car root itself, so the body never counts as a tire.
            if (renderer != GetComponent<Renderer>()) { 
                if (renderer.bounds.size.z > wheelBounds.size.z)
                {
                    wheelBounds = renderer.bounds;
                }
            }
        }

        wheel.radius = wheelBounds.extents.y / transform.localScale.y;
    }

    float getDefaultWheelMass()
    {
        // One twentieth of the car's mass. A 1500 kg body gives 75 kg per wheel before size
        // extras.
        return GetComponent<Rigidbody>().mass / 20f;
    }

    /// <summary>
    /// A positive argument uses the front sizes, a negative one the rear, and zero returns 0. With
    /// 75 kg, width 1.2 and size 1.1 the extra is 75 * 1.32 - 75 = 24 kg; width and size of 1 give
    /// 0.
    /// </summary>
    float getExtraWheelMass(int whichWheel)
    {
        float mass = 0f;
        if (whichWheel > 0)
        {
            mass = getDefaultWheelMass() * activeCar.frontTireWidth * activeCar.frontWheelSize - getDefaultWheelMass();
        } else if (whichWheel < 0)
        {
            mass = getDefaultWheelMass() * activeCar.rearTireWidth * activeCar.rearWheelSize - getDefaultWheelMass();
        }

        return mass;
    }

    /// <summary>
    /// Applies every SetupCar value to the wheels in one pass. Width and size setters each rebuild
    /// the full localScale from activeCar, so the pairs end with the same scale whichever runs
    /// last. The loop then fixes radius, mass, friction and spring targets per axle, chosen by the
    /// sign of each wheel's local z.
    /// </summary>
    void setWheelParameters()
    {
        float defaultWheelMass = getDefaultWheelMass();

        // Set some general suspension parameters
        transform.GetComponent<EasySuspension_HN>().forceShift = 0.1f;

        // Overrides the rest targets captured from the prefab springs, so every wheel set starts
        // from 0.4.
        realFrontSuspensionTargetPosition = 0.4f;
        realRearSuspensionTargetPosition = 0.4f;

        setFrontTireWidth(activeCar.frontTireWidth);
        setFrontTirePosition(activeCar.frontTirePos);

        setRearTireWidth(activeCar.rearTireWidth);
        setRearTirePosition(activeCar.rearTirePos);

        setFrontWheelSize(activeCar.frontWheelSize);
        setRearWheelSize(activeCar.rearWheelSize);
        
        setFrontRideHeight(activeCar.frontRideHeight);
        setRearRideHeight(activeCar.rearRideHeight);
        
        setDampingRatio(activeCar.dampingRatio);

        setMaxSteeringAngle(activeCar.maxSteeringAngle);

        // Iterate though the wheels, change some tire parameters
        foreach (WheelCollider wheel in m_Wheels)
        {
            JointSpring suspensionSpring = wheel.suspensionSpring;

            // assumed vehicle wheel radius
            wheel.radius = 0.34f;

            // Wheels with z exactly 0 match neither branch. They keep their mass and friction, and
            // their spring is written back unchanged.
            if (wheel.transform.localPosition.z > 0f)
            {
                wheel.mass = defaultWheelMass + getExtraWheelMass(1);

                WheelFrictionCurve forwardFriction = wheel.forwardFriction;
                WheelFrictionCurve sidewaysFriction = wheel.sidewaysFriction;
                forwardFriction.extremumSlip = 0.1f;
                forwardFriction.extremumValue = 1f;
                forwardFriction.asymptoteSlip = 0.8f;
                forwardFriction.asymptoteValue = 0.75f;

                // Wider tires lower the slip at peak grip. Width 1 gives 0.1 + 0.5 = 0.6, clamped
                // to 0.4; width 2 gives 0.1; width 2.5 gives -0.15, clamped to 0.025.
                forwardFriction.extremumSlip += (forwardFriction.extremumValue - activeCar.frontTireWidth * 0.5f);
                forwardFriction.extremumSlip = Mathf.Clamp(forwardFriction.extremumSlip, 0.025f, 0.4f);
                sidewaysFriction.extremumSlip = 0.2f;
                sidewaysFriction.extremumValue = 1f;
                sidewaysFriction.asymptoteSlip = 0.3f;
                sidewaysFriction.asymptoteValue = 0.75f;

                // Sideways peak and asymptote slips trail the forward peak by 0.05 each, so width
                // 1 yields 0.4, 0.45 and 0.5.
                sidewaysFriction.extremumSlip = forwardFriction.extremumSlip + 0.05f;
                sidewaysFriction.asymptoteSlip = sidewaysFriction.extremumSlip + 0.05f;

                wheel.forwardFriction = forwardFriction;
                wheel.sidewaysFriction = sidewaysFriction;
                // Only front wheels have their force application point clamped into 0.25..1.
                wheel.forceAppPointDistance = Mathf.Clamp(wheel.forceAppPointDistance, 0.25f, 1f);
                
                suspensionSpring.targetPosition = realFrontSuspensionTargetPosition;
            }
            else if (wheel.transform.localPosition.z < 0f)
            {
                wheel.mass = defaultWheelMass + getExtraWheelMass(-1);

                WheelFrictionCurve forwardFriction = wheel.forwardFriction;
                WheelFrictionCurve sidewaysFriction = wheel.sidewaysFriction;
                forwardFriction.extremumSlip = 0.1f;
                forwardFriction.extremumValue = 1f;
                forwardFriction.asymptoteSlip = 0.8f;
                forwardFriction.asymptoteValue = 0.75f;

                forwardFriction.extremumSlip += (forwardFriction.extremumValue - activeCar.rearTireWidth * 0.5f);
                forwardFriction.extremumSlip = Mathf.Clamp(forwardFriction.extremumSlip, 0.025f, 0.4f);
                sidewaysFriction.extremumSlip = 0.2f;
                sidewaysFriction.extremumValue = 1f;
                sidewaysFriction.asymptoteSlip = 0.3f;
                sidewaysFriction.asymptoteValue = 0.75f;

                sidewaysFriction.extremumSlip = forwardFriction.extremumSlip + 0.05f;
                sidewaysFriction.asymptoteSlip = sidewaysFriction.extremumSlip + 0.05f;

                wheel.forwardFriction = forwardFriction;
                wheel.sidewaysFriction = sidewaysFriction;

                suspensionSpring.targetPosition = realRearSuspensionTargetPosition;
            }
            

            // JointSpring is a struct, so the edited copy must be assigned back to take effect.
            wheel.suspensionSpring = suspensionSpring;
        }
    }

    /// <summary>
    /// Public entry for other scripts after SetupCar values change. It re-applies all parameters,
    /// including the 0.4 rest targets.
    /// </summary>
    public void updateWheelParameters()
    {
        setWheelParameters();
    }

    /// <summary>
    /// Between refresh times it only eases the springs back towards rest. At each refresh it adds a
    /// random offset to all four current targets, so offsets can build up until the easing pulls
    /// them back.
    /// </summary>
    void simulateSuspension()
    {
        if (simulateSuspensionTime > Time.time)
        {
            resetRearSuspensionSmooth();
            return;
        }

        // Faster cars refresh more often. 100 km/h gives 0.2 s, and 250 km/h gives 0.05 s.
        float duration = 0.3f - currentSpeed * 0.001f;
        duration = Mathf.Clamp(duration, 0.02f, 0.2f);

        simulateSuspensionTime = Time.time + duration;

        JointSpring frontSpringLeft = m_Wheels[0].suspensionSpring;
        JointSpring frontSpringRight = m_Wheels[1].suspensionSpring;

        JointSpring rearSpringLeft = m_Wheels[2].suspensionSpring;
        JointSpring rearSpringRight = m_Wheels[3].suspensionSpring;

        // fake the suspension for floating feeling
        float multiplier = currentSpeed * 0.003f;
        // Offset range grows with speed: 0.03 at 10 km/h, and 0.04 from about 14 km/h upwards.
        multiplier = Mathf.Clamp(multiplier, -0.04f, 0.04f);

        frontSpringLeft.targetPosition = frontSpringLeft.targetPosition + UnityEngine.Random.Range(-multiplier, multiplier);
        frontSpringRight.targetPosition = frontSpringRight.targetPosition + UnityEngine.Random.Range(-multiplier, multiplier);
        m_Wheels[0].suspensionSpring = frontSpringLeft;
        m_Wheels[1].suspensionSpring = frontSpringRight;

        rearSpringLeft.targetPosition = rearSpringLeft.targetPosition + UnityEngine.Random.Range(-multiplier, multiplier);
        rearSpringRight.targetPosition = rearSpringRight.targetPosition + UnityEngine.Random.Range(-multiplier, multiplier);
        m_Wheels[2].suspensionSpring = rearSpringLeft;
        m_Wheels[3].suspensionSpring = rearSpringRight;
    }

    /// <summary>
    /// Changes the emission colour on one material slot of the selected brake-light object, then
    /// assigns the array back so the renderer uses the edited materials. Value 0.2 is the dim state
    /// and 0.5 the lit state.
    /// </summary>
    void setBrakeLightEmission(float value)
    {
        Material[] materials = activeCar.brakeLightsPrefabs[activeCar.brakeLightsIndex].GetComponent<Renderer>().materials;

        // Turn on emission color
        Color emissionColor = Color.red * Mathf.LinearToGammaSpace(value);
        materials[activeCar.brakeLightsMaterialIndex].SetColor("_EmissionColor", emissionColor);
        activeCar.brakeLightsPrefabs[activeCar.brakeLightsIndex].GetComponent<Renderer>().materials = materials;
    }

    void turnOnBrakeLights()
    {
        // The brakeLightsOn guard makes the flare doubling happen once per switch-on, matching the
        // single halving in the turn-off coroutine.
        if (!brakeLightsOn)
        {
            setBrakeLightEmission(0.5f);
            brakeLightsOn = true;

            // Turn on flare on if car has one
            if (activeCar.flaresOnBrakeLights)
            {
                LensFlare[] flares = activeCar.physicalCar.transform.Find("Flares").Find("Back").GetComponentsInChildren<LensFlare>();
                foreach (LensFlare flare in flares)
                {
                    flare.brightness *= 2f;
                }
            }
        }
    }

    void turnOffBrakeLights()
    {
        // Only starts a turn-off when the lights are on and none is already pending.
        if (brakeLightsOn && !bTurnoffBrakeLightsCoroutine)
        {
            StartCoroutine(turnOffBrakeLightsCoroutine());
        }
    }

    IEnumerator turnOffBrakeLightsCoroutine()
    {
        if (bTurnoffBrakeLightsCoroutine)
        {
            yield return null;
        }

        bTurnoffBrakeLightsCoroutine = true;
        // Keeps the lights lit for 0.3 s after release. brakeLightsOn is checked again after the
        // wait before dimming.
        yield return new WaitForSeconds(0.3f);

        if (brakeLightsOn)
        {
            setBrakeLightEmission(0.2f);
            brakeLightsOn = false;

            // Dim flare if car has one
            if (activeCar.flaresOnBrakeLights)
            {
                LensFlare[] flares = activeCar.physicalCar.transform.Find("Flares").Find("Back").GetComponentsInChildren<LensFlare>();
                foreach (LensFlare flare in flares)
                {
                    flare.brightness *= 0.5f;
                }
            }
        }
        bTurnoffBrakeLightsCoroutine = false;
    }

    void brakeLights()
    {
        if (m_Wheels == null)
        {
            return;
        }

        // Uses the brake torque that updateWheels set earlier in the same frame, since Update runs
        // updateWheels before updateEffects.
        if (m_Wheels[0].brakeTorque > 0)
        {
            turnOnBrakeLights();
        } else
        {
            turnOffBrakeLights();
        }
    }

    void playBrakeSound()
    {
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        if (m_Wheels == null)
        {
            return;
        }

        if (m_Wheels.Length == 0)
        {
            return;
        }

        if (brakeSound == null)
        {
            return;
        }

        // Brake torque under 1 counts as released and silences the sound.
        if (m_Wheels[0].brakeTorque < 1)
        {
            brakeSound.Stop();
            return;
        }

        if (!brakeSound.isPlaying)
        {
            brakeSound.Play();
        }

        // Louder with speed: 30 km/h gives 0.3, and anything from 50 km/h gives the 0.5 cap.
        // Reverse speeds are negative and clamp to 0.
        float volume = currentSpeedF * 0.01f;
        volume = Mathf.Clamp(volume, 0f, 0.5f);
        brakeSound.volume = volume;
        brakeSound.pitch = UnityEngine.Random.Range(0.9f, 1.0f);
    }

    void brakeEffect(float inputValue, bool bBrakeLights, bool bBrakeSound)
    {
        if (bBrakeLights)
        {
            brakeLights();
        }

        if (bBrakeSound)
        {
            playBrakeSound();
        }

        // Only negative gas, meaning braking or reverse input, dips the nose. Positive values
        // return after the optional lights and sound.
        if (inputValue >= 0f)
        {
            return;
        }

        float value = Mathf.Abs(inputValue);

        JointSpring frontSpring = m_Wheels[0].suspensionSpring;
        // Full reverse input of -1 sets the front target to 0.4 + 0.05 = 0.45 and the rear to 0.4
        // - 0.03 = 0.37.
        frontSpring.targetPosition = realFrontSuspensionTargetPosition + value * 0.05f;

        m_Wheels[0].suspensionSpring = frontSpring;
        m_Wheels[1].suspensionSpring = frontSpring;

        JointSpring rearSpring = m_Wheels[2].suspensionSpring;
        rearSpring.targetPosition = realRearSuspensionTargetPosition - value * 0.03f;
        m_Wheels[2].suspensionSpring = rearSpring;
        m_Wheels[3].suspensionSpring = rearSpring;
    }

    void accelerationEffect(float inputValue)
    {
        // Squat applies only to forward gas and only up to 50 km/h. Above that the springs ease
        // back towards rest.
        if (inputValue <= 0f)
        {
            return;
        }

        if (currentSpeed > 50)
        {
            resetRearSuspensionSmooth();
            return;
        }

        JointSpring rearSpring = m_Wheels[2].suspensionSpring;
        // With the 0.3 push, gas 1.3 gives a rear target of 0.4 + 0.065 = 0.465 and a front target
        // of 0.4 - 0.039 = 0.361.
        rearSpring.targetPosition = realRearSuspensionTargetPosition + inputValue * 0.05f;
        m_Wheels[2].suspensionSpring = rearSpring;
        m_Wheels[3].suspensionSpring = rearSpring;

        JointSpring frontSpring = m_Wheels[0].suspensionSpring;
        frontSpring.targetPosition = realFrontSuspensionTargetPosition - inputValue * 0.03f;

        m_Wheels[0].suspensionSpring = frontSpring;
        m_Wheels[1].suspensionSpring = frontSpring;
    }

    /// <summary>
    /// Snaps both axles straight back to rest. updateInput calls it whenever gasInput is exactly
    /// zero.
    /// </summary>
    void resetSuspension()
    {
        if (m_Wheels == null)
        {
            return;
        }

        if (m_Wheels[0] == null)
        {
            return;
        }

        JointSpring frontSpring = m_Wheels[0].suspensionSpring;
        frontSpring.targetPosition = realFrontSuspensionTargetPosition;

        m_Wheels[0].suspensionSpring = frontSpring;
        m_Wheels[1].suspensionSpring = frontSpring;

        JointSpring rearSpring = m_Wheels[2].suspensionSpring;
        rearSpring.targetPosition = realRearSuspensionTargetPosition;
        m_Wheels[2].suspensionSpring = rearSpring;
        m_Wheels[3].suspensionSpring = rearSpring;
    }

    /// <summary>
    /// Moves both axles towards rest by deltaTime of the remaining gap. At 60 fps that is about
    /// 1.7% per frame.
    /// </summary>
    void resetRearSuspensionSmooth()
    {
        JointSpring frontSpring = m_Wheels[0].suspensionSpring;
        frontSpring.targetPosition = Mathf.Lerp(frontSpring.targetPosition, realFrontSuspensionTargetPosition, Time.deltaTime);

        m_Wheels[0].suspensionSpring = frontSpring;
        m_Wheels[1].suspensionSpring = frontSpring;

        JointSpring rearSpring = m_Wheels[2].suspensionSpring;
        rearSpring.targetPosition = Mathf.Lerp(rearSpring.targetPosition, realRearSuspensionTargetPosition, Time.deltaTime);
        m_Wheels[2].suspensionSpring = rearSpring;
        m_Wheels[3].suspensionSpring = rearSpring;
    }

    // upgrading
    float getUpgradedEngineForTorque()
    {
        // Adds 10% of maxTorque per engine level. Level 3 turns 300 into 390.
        if (activeCar.engineUpgradeLevel == 0)
        {
            return maxTorque;
        }

        engineUpgradeFactor = activeCar.engineUpgradeLevel * 0.1f;
        torqueUpgradeFactor = engineUpgradeFactor;

        return maxTorque + maxTorque * torqueUpgradeFactor;
    }

    /// <summary>
    /// Returns only the added torque, for example 90 at level 3 with 300 base.
    /// </summary>
    public float getTorqueUpgradeAmount()
    {
        engineUpgradeFactor = activeCar.engineUpgradeLevel * 0.1f;
        torqueUpgradeFactor = engineUpgradeFactor;
        return (maxTorque * torqueUpgradeFactor);
    }

    public float getHPUpgradeAmount()
    {
        engineUpgradeFactor = activeCar.engineUpgradeLevel * 0.1f;
        torqueUpgradeFactor = engineUpgradeFactor;
        return (HP * torqueUpgradeFactor);
    }

    /// <summary>
    /// Same 10% per engine level on top speed. Level 3 turns 200 into 260 km/h.
    /// </summary>
    float getUpgradedEngineForTopSpeed()
    {
        if (activeCar.engineUpgradeLevel == 0)
        {
            return topSpeed;
        }

        engineUpgradeFactor = activeCar.engineUpgradeLevel * 0.1f;
        topSpeedUpgradeFactor = engineUpgradeFactor;

        return topSpeed + topSpeed * topSpeedUpgradeFactor;
    }

    public float getTopSpeedUpgradeAmount()
    {
        engineUpgradeFactor = activeCar.engineUpgradeLevel * 0.1f;
        topSpeedUpgradeFactor = engineUpgradeFactor;
        return (topSpeed * topSpeedUpgradeFactor);
    }

    /// <summary>
    /// Adds 20% per acceleration level. Level 2 turns 1.0 into 1.4.
    /// </summary>
    float getUpgradedAcceleration()
    {
        if (activeCar.accelerationUpgradeLevel == 0)
        {
            return acceleration;
        }

        accelerationUpgradeFactor = activeCar.accelerationUpgradeLevel * 0.2f;

        return acceleration + acceleration * accelerationUpgradeFactor;
    }

    public float getAccelerationUpgradeAmount()
    {
        accelerationUpgradeFactor = activeCar.accelerationUpgradeLevel * 0.2f;
        return (acceleration * accelerationUpgradeFactor);
    }

    float getUpgradedBrakes()
    {
        if (activeCar.brakeUpgradeLevel == 0)
        {
            return brakeTorque;
        }

        brakeUpgradeFactor = activeCar.brakeUpgradeLevel * 0.3f;

        return brakeTorque + brakeTorque * brakeUpgradeFactor;
    }

    /// <summary>
    /// Trims horizontal world velocity and leaves y alone, so falling is unaffected. updateWheels
    /// calls it once per wheel while braking. At level 2 each call multiplies by 0.9984, about
    /// 0.9936 per frame with four wheels.
    /// </summary>
    void applyUpgradedBrakes()
    {
        if (activeCar.brakeUpgradeLevel == 0)
        {
            return;
        }

        float dragForce = 1.0f - (0.001f + (activeCar.brakeUpgradeLevel * 0.0003f));

        GetComponent<Rigidbody>().velocity = new Vector3(GetComponent<Rigidbody>().velocity.x * dragForce, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z * dragForce);
    }

    private void performAccelerationTest()
    {

        // A standstill restarts the timer. The first frame at 100 km/h or more logs the time, and
        // later frames stay quiet until the car stops again.
        if (currentSpeed == 0)
        {
            testStartTime = Time.time;
            testCompleted = false;
            Debug.Log("test started: " + Time.time);
            return;
        }

        if (currentSpeed >= 100 && !testCompleted)
        {
            testCompleted = true;
            testEndTime = Time.time;

            testElapsedTime = testEndTime - testStartTime;

            Debug.Log("100 km in: " + testElapsedTime);
            return;
        }

        if (!testCompleted)
        {
            Debug.Log(currentSpeed);
        }
    }

    /// <summary>
    /// Order matters. updateInput computes speed and torque, updateWheels applies them, and the
    /// effects read the brake state just written. simulateSuspension works on the squat and dive
    /// targets set moments earlier, and gears change last.
    /// </summary>
    void Update()
    {
        setCOM();
        // With no wheels yet, or a destroyed wheel 0, it retries initWheels and skips the frame.
        if (m_Wheels == null || m_Wheels.Length == 0)
        {
            initWheels();
            return;
        } else
        {
            if (m_Wheels[0] == null)
            {
                initWheels();
                return;
            }
        }

        updateInput();
        updateWheels();
        updateEffects();

        // use new simulate suspension method
        simulateSuspension();
        updateGear();
    }

    void LateUpdate()
    {
        if (bFirstRender)
        {
            firstRenderJobs();
        }
    }

    // Updates the visual wheels (not the wheelcolliders)
    void updateWheels()
    {
        if (m_Wheels == null)
        {
            return;
        }

        // Set on one collider because the sub-step setting applies to every wheel collider of the
        // vehicle.
        m_Wheels[0].ConfigureVehicleSubsteps(this.criticalSpeed, this.stepsBelow, this.stepsAbove);

        // The assists run before the wheel loop so any steering correction from tractionControl
        // reaches steerAngle this frame.
        drivingAssist();
        tractionControl();

        foreach (WheelCollider wheel in m_Wheels)
        {
            if (wheel.transform.localPosition.z > 0)
            { // Front wheels
                wheel.steerAngle = steeringInput;
            }

            wheel.brakeTorque = brake;

            if (brake > 0f)
            {
                // Apply upgraded brakes
                applyUpgradedBrakes();
            }

            // Torque split per axle. Rear drive gives the rear full torque and the front 25%,
            // front drive gives the front full and the rear 10%, and all-wheel drive gives each
            // wheel half. With torque 300 and rear drive, the rears get 300 and the fronts 75.
            if (wheel.transform.localPosition.z < 0 && driveType == DriveType_HN.RearWheelDrive)
            { // Rear wheels
                wheel.motorTorque = torque;
            } else if (wheel.transform.localPosition.z >= 0 && driveType == DriveType_HN.FrontWheelDrive)
            { // Front wheels
                wheel.motorTorque = torque;
            } else if (driveType == DriveType_HN.AllWheelDrive)
            { // All wheels
                wheel.motorTorque = torque / 2f;
            }

            if (wheel.transform.localPosition.z >= 0 && driveType == DriveType_HN.RearWheelDrive)
            { // Front wheels
                wheel.motorTorque = torque * 0.25f;
            }

            if (wheel.transform.localPosition.z < 0 && driveType == DriveType_HN.FrontWheelDrive)
            { // Rear wheels
                wheel.motorTorque = torque * 0.1f;
            }

            // Update visual wheels if any.
            // Get world pose from wheelcollider
            Quaternion q;
            Vector3 p;
            // Pose includes suspension travel and wheel spin, so the visual wheel follows the
            // collider exactly.
            wheel.GetWorldPose(out p, out q);

            // Assume that the only child of the wheelcollider is the wheel shape.
            Transform shapeTransform = wheel.transform.GetChild(0);

            if (shapeTransform != null)
            {
                shapeTransform.position = p;
                shapeTransform.rotation = q;
            }
        }
    }

    void updateInput()
    {
        // AI input comes from AICar values scaled by maxAngle. Player input adds the keyboard axes
        // and the MobileInput values, and steering is scaled by the control sensitivity.
        if (isAI)
        { // AI car
            steeringInput = maxAngle * GetComponent<AICar>().getSteeringInput();
            gasInput = GetComponent<AICar>().getGasInput();
        } else
        {// Player car
            float inputVertical = Input.GetAxis("Vertical");
            steeringInput = maxAngle * Input.GetAxis("Horizontal") * MobileInput.ins.getControlSensitivity();
            gasInput = inputVertical;

            if (gasInput < 0f)
            {
                direction = -1;
            }

            steeringInput += maxAngle * MobileInput.ins.steeringInputMobile;
            gasInput += MobileInput.ins.gasInputMobile;

            // Holding the mobile brake with a reverse duration above 0.5 jumps straight to reverse
            // without the shift coroutine or its delay.
            if (MobileInput.ins.brakeInputMobile > 0f && MobileInput.ins.brakeDurationForReverseGear > 0.5f)
            {
                currentGear = -1;
                direction = -1;
                gasInput = -1f;
            } else if (currentSpeed > 0)
            {
                // Rolling forward clears the held-brake duration, so reverse needs a fresh hold.
                MobileInput.ins.brakeDurationForReverseGear = 0f;
            }
        }

        // pedal to the metal to beat the best score
        if (currentSpeed < 100 && currentGear > 0 && !GarageManager.ins.isGarage)
        {
            // Adds a 0.3 push in forward gears under 100 km/h outside the garage, so with no pedal
            // the car still accelerates. Zeroing brake here also makes the brake Lerp below start
            // from 0 in these frames.
            gasInput = gasInput + 0.3f;
            brake = 0f;
        }

        if (GarageManager.ins.isGarage)
        {
            gasInput = 0f;
            steeringInput = 0f;
        }

        // Outside the garage, any game state other than Running zeroes the controls.
        if (!GarageManager.ins.isGarage)
        {
            if (CarGameManager.ins.gameState != CarGameManager.GameState.Running)
            {
                gasInput = 0f;
                steeringInput = 0f;
            }
        }

        // Only an exact zero resets the ramp, suspension and lights. Any push or axis noise keeps
        // accelerating.
        if (gasInput == 0)
        {
            currentAcceleration = 0f;
            resetSuspension();
            turnOffBrakeLights();
        } else
        {
            // Gas pedal pressed, increase acceleration value
            currentAcceleration += gasInput * Time.deltaTime;
            // Gas 1.3 at 60 fps adds about 0.022 per frame, so the ramp reaches 1 in roughly 0.77
            // s. Reverse input drains it through zero towards -1.
            currentAcceleration = Mathf.Clamp(currentAcceleration, -1f, 1f);
        }

        // upgradedEngineMaxTorque is the maximum value possible after all upgrades
        float upgradedEngineMaxTorque = getUpgradedEngineForTorque();
        // torque is the vehicle's produced torque on the related wheels
        torque = currentAcceleration * upgradedEngineMaxTorque;

        // only use acceleration upgrade when we are below 100 km
        if (currentSpeed < 100)
        {
            // The speed checked here is last frame's, because limitTopSpeed updates currentSpeed
            // further down.
            float upgradedAcceleration = getUpgradedAcceleration();
            torque = torque * upgradedAcceleration;
        }

        // Modify the torque produced by the drive mode value, this way torque won't change the engine behaviour
        float driveModeTorqueMultiplier = 0.6f + (driveMode + 2f) * 0.05f;
        // Drive mode 8 gives 0.6 + 0.5 = 1.1, clamped to 1. Mode 0 gives 0.7, and mode 2 gives
        // 0.8. With full ramp, no upgrades and mode 2, torque is 300 * 0.8 = 240.
        driveModeTorqueMultiplier = Mathf.Clamp(driveModeTorqueMultiplier, 0.7f, 1f);
        torque *= driveModeTorqueMultiplier;

        // Besides capping torque, this computes currentSpeedF, currentSpeed and upgradedTopSpeed
        // for the rest of the frame.
        torque = limitTopSpeed(torque);

        // Brakes engage when gas opposes motion: negative gas while rolling forward, or positive
        // gas while rolling backward.
        var upgradedBrakes = ((gasInput < 0f && currentSpeed > 0) || (gasInput > 0f && currentSpeed < 0)) ? getUpgradedBrakes() : 0f;

        // When gas does not brake, the player's mobile brake button or the AI's brake input can,
        // but only while rolling forward.
        if (upgradedBrakes == 0f && !isAI)
        {
            upgradedBrakes = ((MobileInput.ins.brakeInputMobile > 0f && currentSpeed > 0) ? getUpgradedBrakes() : 0f);

        } else if (upgradedBrakes == 0f && isAI)
        {
            upgradedBrakes = ((GetComponent<AICar>().getBrakeInput() > 0f && currentSpeed > 0) ? getUpgradedBrakes() : 0f);
        }

        if (upgradedBrakes > 0f)
        {
            // Braking ramps in slowly. At 60 fps brake moves 0.83% of the gap each frame, while
            // release drops it to 0 at once.
            brake = Mathf.Lerp(brake, upgradedBrakes, Time.deltaTime * 0.5f);
        } else
        {
            brake = upgradedBrakes;
        }
    }

    void updateEffects()
    {
        // Runs lights, brake sound and nose dive from the same gasInput that updateInput just set.
        brakeEffect(gasInput, true, true);

        accelerationEffect(gasInput);

        // Calculate engine RPM based on speed and gear
        calculateEngineRPM();
        playEngineSound(torque);

        if (!isAI)
        {
            if (steeringWheelPivot != null)
            {
                // Rolls the steering wheel model around its z axis by the negated wheel angle in
                // degrees.
                steeringWheelPivot.eulerAngles = new Vector3(steeringWheelPivot.eulerAngles.x, steeringWheelPivot.eulerAngles.y, -steeringInput);
            }

            dashboard.updateDashBoard(currentSpeedF, 0f, upgradedTopSpeed, engineRPM, 0f, maxEngineRPM);
            if (speedDialText != null)
            {
                // Shows the speed without sign, so reversing at -12 reads 12.
                speedDialText.text = Math.Abs(currentSpeed).ToString();
            }
        }
    }

    public int getCurrentSpeed()
    {
        return currentSpeed;
    }

    public float getCurrentSpeedF()
    {
        return currentSpeedF;
    }

    public float getGasInput()
    {
        return gasInput;
    }

    float limitTopSpeed(float torque)
    {
        // Converts m/s to km/h, so 20 m/s becomes 72. A zero velocity normalises to the zero
        // vector, giving a dot product of 0 and a positive sign.
        currentSpeedF = carRigidbody.velocity.magnitude * 3.6f;
        // get forward and backward speed separately
        if (Vector3.Dot(transform.forward, Vector3.Normalize(carRigidbody.velocity)) < 0)
        {
            currentSpeedF = -currentSpeedF;
        }

        if (currentGear < totalGears)
        {
            // Below top gear, torque is cut above the next gear's speed plus 10. A gear whose next
            // entry is 90 stops pulling above 100 km/h until it shifts up.
            if (currentSpeedF > getGearSpeed(currentGear + 1) + 10)
            {
                torque = 0f;
            }
        }

        // The cast truncates towards zero, so 72.8 becomes 72 and -0.9 becomes 0.
        currentSpeed = (int)currentSpeedF; // CALCULATING SPEED HERE
        upgradedTopSpeed = getUpgradedEngineForTopSpeed();

        // The forward limit uses the engine-upgraded top speed. The reverse limit uses the fixed
        // topReverseSpeed.
        if (currentSpeed > upgradedTopSpeed)
        {
            torque = 0f;
        } else if (currentSpeed < topReverseSpeed)
        {
            torque = 0f;
        }

        return torque;
    }

    void calculateEngineRPM()
    {
        // Clamp gear RPM to RPM range.
        if (currentGear < totalGears && currentGear > 0)
        {
            // For gears 1..totalGears-1, RPM climbs across the band between this gear's speed and
            // the next. With 50 and 90 km/h, 70 km/h and 7000 max: limiter 40, gearIn 20 and ratio
            // 175, giving 700 + 7000 - 3500 = 4200.
            float gearLimiter = (getGearSpeed(currentGear + 1) - getGearSpeed(currentGear));
            float gearIn = (getGearSpeed(currentGear + 1) - currentSpeedF);
            float gearRatio = (maxEngineRPM / gearLimiter);

            rawEngineRPM = (currentSpeedF * 10f + ((maxEngineRPM) - (gearRatio * gearIn)));
            rawEngineRPM = Mathf.Clamp(rawEngineRPM, 0f, maxEngineRPM);
        } else if (currentGear == totalGears)
        {
            // Top gear holds a fixed 80% of maximum RPM. Neutral and reverse fall through to 1.
            rawEngineRPM = maxEngineRPM * 0.8f;
        } else
        {
            rawEngineRPM = 1f;
        }

        engineRPM = Mathf.Lerp(engineRPM, rawEngineRPM, Time.deltaTime);

        // Looked up every frame, so an ExhaustSmoke child must exist or this throws.
        ParticleSystem[] exhaustParticles = transform.Find("ExhaustSmoke").GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem exhaustParticle in exhaustParticles)
        {
            if (GarageManager.ins.isGarage)
            {
                exhaustParticle.gameObject.SetActive(false);
                continue;
            }

            if (exhaustParticle.transform.name.Equals("RightSmoke") || exhaustParticle.transform.name.Equals("LeftSmoke"))
            {
                var emission = exhaustParticle.emission;
                var main = exhaustParticle.main;

                // Smoke speeds up and shortens with speed. At 20 km/h the start speed is 3 and the
                // lifetime 1, and from 30 km/h the lifetime multiplier is 0 or less.
                main.startSpeedMultiplier = currentSpeedF * 0.05f + 2f;
                main.startLifetimeMultiplier = 3f - currentSpeedF * 0.1f;
            }
        }
    }

    /// <summary>
    /// Sets the center of mass each frame from drive type alone.
    /// </summary>
    void setCOM()
    {
        // Nothing is set until a wheel set exists. The position then depends only on the drive
        // type: 0.5 for all-wheel drive, 0.7 for front and 0.6 for rear, at 0.2 below the pivot.
        if (m_Wheels == null || m_Wheels.Length == 0 || m_Wheels[0] == null)
        {
            return;
        }

        // by default the center of mass should be in the middle
        float startPos = 0.5f;

        // If the car is a front wheel drive, skidding will be at the front
        if (driveType == DriveType_HN.FrontWheelDrive)
        {
            startPos = 0.7f;
        }

        // same as front wheel
        if (driveType == DriveType_HN.RearWheelDrive)
        {
            startPos = 0.6f;
        }

        // centerOfMass is in the rigidbody's local space, so z points along the car's forward
        // axis.
        GetComponent<Rigidbody>().centerOfMass = new Vector3(0f, -0.2f, startPos);
        Debug.DrawRay(GetComponent<Rigidbody>().transform.position + new Vector3(0f, -0.2f, startPos), transform.up * 3.0f, Color.red);
    }

    /// <summary>
    /// Moves every collider's centre height, and with it the suspension mount, without touching the
    /// wheel transforms.
    /// </summary>
    public void setRideHeight(float value)
    {
        foreach (WheelCollider wheel in m_Wheels)
        {
            wheel.center = new Vector3(wheel.center.x, value, wheel.center.z);
        }
    }

    public void setFrontRideHeight(float value)
    {
        m_Wheels[0].center = new Vector3(m_Wheels[0].center.x, value, m_Wheels[0].center.z);
        m_Wheels[1].center = new Vector3(m_Wheels[1].center.x, value, m_Wheels[1].center.z);
    }

    public float getFrontRideHeight()
    {
        return m_Wheels[0].center.y;
    }

    public void setRearRideHeight(float value)
    {
        m_Wheels[2].center = new Vector3(m_Wheels[2].center.x, value, m_Wheels[2].center.z);
        m_Wheels[3].center = new Vector3(m_Wheels[3].center.x, value, m_Wheels[3].center.z);
    }

    public float getRearRideHeight()
    {
        return m_Wheels[2].center.y;
    }

    public void resetRideHeight(SetupCar car)
    {
        foreach (WheelCollider wheel in m_Wheels)
        {
            // Sorts by local z sign, putting wheels with z 0 in the front group. Each wheel
            // receives the car's value for its axle.
            if (wheel.transform.localPosition.z >= 0)
            { // Front wheels
                wheel.center = new Vector3(wheel.center.x, car.frontRideHeight, wheel.center.z);
            } else if (wheel.transform.localPosition.z < 0)
            { // Rear wheels
                wheel.center = new Vector3(wheel.center.x, car.rearRideHeight, wheel.center.z);
                Debug.Log("rear ride reset to: " + getRearRideHeight());
            }
        }
    }

    // we need to adjust wheel collider radius too
    public void setFrontTireWidth(float value)
    {
        // Width goes into x scale and wheel size into y and z, always read from activeCar, so both
        // front wheels keep the same full scale.
        m_Wheels[0].transform.localScale = new Vector3(value, activeCar.frontWheelSize, activeCar.frontWheelSize);
        m_Wheels[1].transform.localScale = new Vector3(value, activeCar.frontWheelSize, activeCar.frontWheelSize);
    }

    public void setFrontTirePosition(float value)
    {
        // Mirrors the pair: 0.8 puts wheel 0 at x 0.8 and wheel 1 at x -0.8.
        m_Wheels[0].transform.localPosition = new Vector3(value, m_Wheels[0].transform.localPosition.y, m_Wheels[0].transform.localPosition.z);
        m_Wheels[1].transform.localPosition = new Vector3(-value, m_Wheels[1].transform.localPosition.y, m_Wheels[1].transform.localPosition.z);
    }

    public void setRearTireWidth(float value)
    {
        m_Wheels[2].transform.localScale = new Vector3(value, activeCar.rearWheelSize, activeCar.rearWheelSize);
        m_Wheels[3].transform.localScale = new Vector3(value, activeCar.rearWheelSize, activeCar.rearWheelSize);
    }

    public void setRearTirePosition(float value)
    {
        m_Wheels[2].transform.localPosition = new Vector3(value, m_Wheels[2].transform.localPosition.y, m_Wheels[2].transform.localPosition.z);
        m_Wheels[3].transform.localPosition = new Vector3(-value, m_Wheels[3].transform.localPosition.y, m_Wheels[3].transform.localPosition.z);
    }

    public void resetTireWidthAndPosition(SetupCar car)
    {
        // The setters run once per matching wheel and set both wheels of an axle each time, so the
        // repeats produce the same result. Widths and positions come from car, while wheel sizes
        // inside the width setters still come from activeCar.
        foreach (WheelCollider wheel in m_Wheels)
        {
            if (wheel.transform.localPosition.z >= 0)
            { // Front wheels
                setFrontTireWidth(car.frontTireWidth);
                setFrontTirePosition(car.frontTirePos);
            } else if (wheel.transform.localPosition.z < 0)
            { // Rear wheels
                setRearTireWidth(car.rearTireWidth);
                setRearTirePosition(car.rearTirePos);
            }
        }
    }

    public void setFrontWheelSize(float value)
    {
        // Keeps activeCar's tire width in x while y and z take the new size.
        m_Wheels[0].transform.localScale = new Vector3(activeCar.frontTireWidth, value, value);
        m_Wheels[1].transform.localScale = new Vector3(activeCar.frontTireWidth, value, value);
    }

    public float getFrontWheelSize()
    {
        return m_Wheels[0].transform.localScale.y;
    }

    public void setRearWheelSize(float value)
    {
        m_Wheels[2].transform.localScale = new Vector3(activeCar.rearTireWidth, value, value);
        m_Wheels[3].transform.localScale = new Vector3(activeCar.rearTireWidth, value, value);
    }

    public float getRearWheelSize()
    {
        return m_Wheels[2].transform.localScale.y;
    }

    public void resetWheelSize(SetupCar car)
    {
        foreach (WheelCollider wheel in m_Wheels)
        {
            if (wheel.transform.localPosition.z >= 0)
            { // Front wheels
                // Like the width reset, this relies on setters that already handle both wheels of
                // the axle.
                setFrontWheelSize(car.frontWheelSize);
            } else if (wheel.transform.localPosition.z < 0)
            { // Rear wheels
                setRearWheelSize(car.rearWheelSize);
            }
        }
    }

    public void setDampingRatio(float value)
    {
        // Writes straight to the suspension helper, which must be on the same object.
        transform.GetComponent<EasySuspension_HN>().dampingRatio = value;
    }

    public void resetDampingRatio(SetupCar car)
    {
        transform.GetComponent<EasySuspension_HN>().dampingRatio = car.dampingRatio;
    }

    public void setMaxSteeringAngle(float val)
    {
        // Read every frame by updateInput and tractionControl, so a change takes effect on the
        // next frame.
        this.maxAngle = val;
    }

    public void resetMaxSteeringAngle(SetupCar car)
    {
        this.maxAngle = car.maxSteeringAngle;
    }

    // mostly done in play mode
    // we initialize the sounds for engine here
    public void initSounds()
    {
        // In the garage no sources are made, so the null checks in playEngineSound and
        // playBrakeSound keep those methods silent. NOS and turbo sources exist only when their
        // flags are set.
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        engineSoundOn = AudioSourceManager.ins.NewAudioSource(gameObject, "Engine Sound On AudioSource", 5f, 100f, 0f, engineClipOn, true, true, false);
        engineSoundOff = AudioSourceManager.ins.NewAudioSource(gameObject, "Engine Sound Off AudioSource", 5f, 100f, 0f, engineClipOff, true, true, false);
        engineSoundIdle = AudioSourceManager.ins.NewAudioSource(gameObject, "Engine Sound Idle AudioSource", 5f, 100f, 0f, engineClipIdle, true, true, false);
        reversingSound = AudioSourceManager.ins.NewAudioSource(gameObject, "Reverse Sound AudioSource", 5f, 10f, 0f, reversingClip, true, false, false);
        windSound = AudioSourceManager.ins.NewAudioSource(gameObject, "Wind Sound AudioSource", 5f, 10f, 0f, windClip, true, true, false);
        brakeSound = AudioSourceManager.ins.NewAudioSource(gameObject, "Brake Sound AudioSource", 5f, 10f, 0f, brakeClip, true, true, false);

        if (useNOS)
        {
            NOSSound = AudioSourceManager.ins.NewAudioSource(gameObject, "NOS Sound AudioSource", 5f, 10f, 1f, NOSClip, true, false, false);
        }
        if (useTurbo)
        {
            turboSound = AudioSourceManager.ins.NewAudioSource(gameObject, "Turbo Sound AudioSource", 0.1f, 0.5f, 0f, turboClip, true, true, false);
            // Puts a high-pass filter on the turbo source through the same manager.
            AudioSourceManager.ins.NewHighPassFilter(turboSound, 10000f, 10);
        }
    }

    public void toggleEngine()
    {
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        // A running engine stops at once. A stopped one starts the two-second start sequence.
        // While starting, both branches are skipped.
        if (engineRunning && !engineStarting)
        {
            engineRunning = false;
            fuelInput = 0f;
        } else if (!engineStarting)
        {
            StartCoroutine(startEngineCoroutine());
        }

    }

    public void startEngine()
    {
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        // Unlike toggleEngine, this never stops a running engine.
        if (engineRunning || engineStarting)
        {
            return;
        }

        StartCoroutine(startEngineCoroutine());
    }

    IEnumerator startEngineCoroutine()
    {
        Debug.Log("Starting engine...");
        engineRunning = false;
        // engineStarting blocks toggleEngine and startEngine for the whole sequence. engineRunning
        // turns true after 1 s, and the block lifts after 2 s.
        engineStarting = true;

        engineStartSound = AudioSourceManager.ins.NewAudioSource(gameObject, "Engine Start AudioSource", 5f, 10f, 1f, engineStartClip, false, true, true);

        if (engineStartSound.isPlaying)
        {
            engineStartSound.Play();
        }

        yield return new WaitForSeconds(1.0f);
        engineRunning = true;
        fuelInput = 1f;
        yield return new WaitForSeconds(1.0f);
        engineStarting = false;

        if (engineRunning)
        {
            Debug.Log("Engine is running: " + engineRunning);
        }
    }

    bool isGoodRpmForGear(int gear)
    {
        // Top gear always counts as fine. Below it, the speed must stay under 80% of the next
        // gear's speed, so a next gear of 90 km/h allows up to 71.
        if (gear >= totalGears) return true;

        float upToNextGear = getGearSpeed(gear + 1);

        if (currentSpeed < upToNextGear - (upToNextGear * 0.2f))
        {
            return true;
        }

        return false;
    }

    void playEngineSound(float value)
    {
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        if (engineSoundOn == null)
        {
            return;
        }

        if (engineSoundOff == null)
        {
            return;
        }

        if (engineSoundIdle == null)
        {
            return;
        }

        // Make the engine sound "fade out" with the vehicle audio if the engine is not running.
        if (!engineRunning)
        {
            // With the engine off, each pitch eases towards 0 at deltaTime * 50, about 83% of the
            // gap per frame at 60 fps. All three sources stop once every pitch is at or below 0.1.
            engineSoundOn.pitch = Mathf.Lerp(engineSoundOn.pitch, 0f, Time.deltaTime * 50f);
            engineSoundOff.pitch = Mathf.Lerp(engineSoundOff.pitch, 0f, Time.deltaTime * 50f);
            engineSoundIdle.pitch = Mathf.Lerp(engineSoundOff.pitch, 0f, Time.deltaTime * 50f);

            if ((engineSoundOn.pitch <= 0.1f) && (engineSoundOff.pitch <= 0.1f) && (engineSoundIdle.pitch <= 0.1f))
            {
                engineSoundOn.Stop();
                engineSoundOff.Stop();
                engineSoundIdle.Stop();
                return;
            }
        } else
        {
            if (!engineSoundOn.isPlaying)
            {
                engineSoundOn.Play();
            }

            if (!engineSoundOff.isPlaying)
            {
                engineSoundOff.Play();
            }

            if (!engineSoundIdle.isPlaying)
            {
                engineSoundIdle.Play();
            }
        }

        // New calculations to make this engine sound heftier.
        if (engineSoundOn && currentSpeed > 1)
        {
            // The Lerp factor deltaTime * speed * 5 reaches 1 above about 3 km/h at 60 fps, so the
            // on-throttle volume is simply gas * 0.4, which is 0.52 with the 0.3 push.
            engineSoundOn.volume = Mathf.Lerp(0f, gasInput * 0.4f, Time.deltaTime * currentSpeed * 5f);
            engineSoundOn.pitch = Mathf.Lerp(engineSoundOn.pitch, Mathf.Lerp(minEngineSoundPitch, maxEngineSoundPitch, (engineRPM / maxEngineRPM)), Time.deltaTime * 50);

            if (isGoodRpmForGear(currentGear))
            {
            }
        } else
        {
            engineSoundOn.volume = 0f;
        }

        // New calculations to make this engine sound heftier.
        if (engineSoundOff && currentSpeed > 1)
        {
            // The off-throttle layer gets quieter as gas rises and as the idle layer gets louder.
            // Gas 0.3 with idle volume 0.1 gives 0.2.
            engineSoundOff.volume = 0.5f - gasInput - (engineSoundIdle.volume - 0.1f);
            engineSoundOff.pitch = Mathf.Lerp(engineSoundOff.pitch, Mathf.Lerp(minEngineSoundPitch, maxEngineSoundPitch, (engineRPM / maxEngineRPM)), Time.deltaTime * 50);
        } else
        {
            engineSoundOff.volume = 0f;
        }

        // New calculations to make this engine sound heftier.
        if (engineSoundIdle)
        {
            // Idle volume falls from 1 to 0.1 across the lower half of the RPM range. 1750 of 7000
            // RPM gives 0.55, and 3500 or more gives 0.1.
            engineSoundIdle.volume = Mathf.Lerp(1f, 0.1f, engineRPM / (maxEngineRPM / 2f));
            engineSoundIdle.pitch = Mathf.Lerp(engineSoundIdle.pitch, Mathf.Lerp(minEngineSoundPitch, maxEngineSoundPitch, (engineRPM / maxEngineRPM)), Time.deltaTime * 50);
        }
    }

    float getGearSpeed(int gear)
    {
        // Gear N reads index N - 1 clamped to the table, so neutral and reverse both read the
        // first entry and gears past totalGears read the last.
        int index = gear - 1;
        index = Mathf.Clamp(index, 0, totalGears - 1);

        return gearSpeed[index];
    }

    void updateGear()
    {
        // Shifting is skipped in the garage, so the car stays in neutral there.
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        if (automaticGear)
        {
            updateAutomaticGear();
        } else
        {
            updateManualGear();
        }
    }

    void updateManualGear()
    {
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        if (currentSpeed > 0)
        {
            // Reverse lights go off as soon as the car rolls forward.
            transform.Find("ReverseLights").gameObject.SetActive(false);
        }

        if (currentSpeed >= getGearSpeed(currentGear + 1))
        {
            if (currentGear > 1)
            {
                brakeEffect(0.5f, false, false);
            }
        }

        if (direction == -1 || currentSpeed < 0)
        { // Play sound if car is held in reverse.
            if (!reversingSound.isPlaying)
            {
                reversingSound.Play();
            }

            // Modify the sound while driving in reverse.
            reversingSound.volume = Mathf.Lerp(0f, 1f, -currentSpeed / 50f);
            reversingSound.pitch = reversingSound.volume;
        } else
        { // Mute the sound if car isn't being driven in reverse. REQUIRED!!
            if (reversingSound.isPlaying)
            {
                reversingSound.Stop();
            }

            // Mute the "reversing" sound.
            reversingSound.volume = 0f;
            reversingSound.pitch = 0f;
        }
    }

    public void manualGearUp()
    {
        if (changingGear)
        {
            return;
        }

        // Range checks happen in changeGearCoroutine, so stepping past top gear or below reverse
        // does nothing.
        StartCoroutine(changeGearCoroutine(currentGear + 1));
    }

    public void manualGearDown()
    {
        if (changingGear)
        {
            return;
        }

        StartCoroutine(changeGearCoroutine(currentGear - 1));
    }

    public void manualGearNeutral()
    {
        if (changingGear)
        {
            return;
        }

        StartCoroutine(changeGearCoroutine(0));
    }

    public void manualGearReverse()
    {
        if (changingGear)
        {
            return;
        }

        StartCoroutine(changeGearCoroutine(-1));
    }


    void updateAutomaticGear()
    {
        if (GarageManager.ins.isGarage)
        {
            return;
        }

        if (currentSpeed > 0)
        {
            transform.Find("ReverseLights").gameObject.SetActive(false);
        }

        // Asking for reverse while rolling backwards shifts to reverse, unless a shift is under way.
        if (gasInput < 0 && !changingGear)
        {
            // Local z of the velocity is negative only when actually rolling backwards, so reverse
            // input while moving forward only brakes.
            if (transform.InverseTransformDirection(GetComponent<Rigidbody>().velocity).z < 0)
            {
                // StartCoroutine runs the coroutine up to its first wait at once, so changingGear
                // is already true for the check below.
                StartCoroutine(changeGearCoroutine(-1));
            }
        }

        if (!changingGear)
        { // Don't change gears rapidly, if the game is already shifting gears!
            // Upshifts happen 10 km/h before the next gear's speed. With entries 40, 70, 100,
            // first gear shifts at 60 and second at 90.
            var shiftSpeed = getGearSpeed(currentGear + 1) - 10;

            if (gasInput > 0 && currentSpeed >= shiftSpeed && currentGear < totalGears)
            {
                StartCoroutine(changeGearCoroutine(currentGear + 1));
            } else if (gasInput == 0 && currentSpeed < getGearSpeed(currentGear) - 20 && currentGear > 1)
            {
                StartCoroutine(changeGearCoroutine(currentGear - 1));
            } else if (currentSpeed >= getGearSpeed(currentGear + 1) && currentGear > 1)
            {
                brakeEffect(0.5f, false, false);
            } else if (currentSpeed == 0 && gasInput == 0 && currentGear > 0)
            { // Neutral when stopped
                StartCoroutine(changeGearCoroutine(0));
            }
        }

        if (direction == -1 || currentSpeed < 0)
        { // Play sound if car is held in reverse.
            // Unlike the manual path, this returns when no reverse source exists, which is the
            // case in the garage or before initSounds.
            if (reversingSound == null)
            {
                return;
            }

            if (!reversingSound.isPlaying)
            {
                reversingSound.Play();
            }

            // Modify the sound while driving in reverse.
            reversingSound.volume = Mathf.Lerp(0f, 1f, -currentSpeed / 50f);
            reversingSound.pitch = reversingSound.volume;
        } else
        { // Mute the sound if car isn't being driven in reverse. REQUIRED!!
            if (reversingSound == null)
            {
                return;
            }

            if (reversingSound.isPlaying)
            {
                reversingSound.Stop();
            }

            // Mute the "reversing" sound.
            reversingSound.volume = 0f;
            reversingSound.pitch = 0f;
        }
    }

    internal IEnumerator changeGearCoroutine(int gear)
    {
        // Shifting into the current gear does nothing.
        if (currentGear == gear)
            yield break;

        // Requests above totalGears or below reverse are ignored before the flag is set, so they
        // never block other shifts.
        if (gear > totalGears || gear < -1)
        {
            yield break;
        }

        changingGear = true;
        // previousGear is recorded before the delay. The flame check therefore runs while both
        // fields still hold the old gear.
        previousGear = currentGear;

        print("Shifted to: " + gear);

        if (gear == -1)
        {
            // Reverse lights come on when the shift starts, not when it finishes.
            transform.Find("ReverseLights").gameObject.SetActive(true);
        }
        else
        {
            if (currentSpeed > 0)
            {
                transform.Find("ReverseLights").gameObject.SetActive(false);
            }
        }

        rawEngineRPM = 0f;
        showExhaustFlame();

        // Higher engine levels shift faster: the 0.35 s default becomes 0.25 s at level 2.
        yield return new WaitForSeconds(gearShiftingDelay - (activeCar.engineUpgradeLevel * 0.05f));

        // The gear and direction change only after the delay. Until then torque limits still use
        // the old gear.
        if (gear == -1)
        {
            currentGear = -1;
            direction = -1;
        } else
        {
            currentGear = gear;
            direction = 1;
        }

        changingGear = false;
        // Flames stay visible 0.25 s after the shift ends.
        yield return new WaitForSeconds(0.25f);
        hideExhaustFlame();
    }

    public void showExhaustFlame()
    {
        // Flames need engine level 2 or higher. Lower levels hide them instead.
        if (activeCar.engineUpgradeLevel < 2)
        {
            hideExhaustFlame();
            return;
        }

        // do not show flame when there is no acceleration
        if (currentGear < 1 || gasInput <= 0f) return;

        // do not show any flames when changing gear from up to down
        if (currentGear < previousGear) return;

        // do not show any flames if the speed is low
        if (currentSpeed < 10) return;

        // play turbo blow sound
        if (turboBlowClips.Length != 0 && gasInput > 0f)
        {
            // Each blow makes a new source with a random clip. Random.Range with integers excludes
            // the upper bound, so every index stays valid.
            turboBlowSound = AudioSourceManager.ins.NewAudioSource(gameObject, "Turbo Blow AudioSource", 5f, 5f, 0.3f, turboBlowClips[UnityEngine.Random.Range(0, turboBlowClips.Length)], false, true, true);

            if (!turboBlowSound.isPlaying)
            {
                turboBlowSound.Play();
            }
        }

        // Missing flame children are tolerated, but the ExhaustSmoke parent must exist.
        Transform rightFlame = transform.Find("ExhaustSmoke").Find("RightFlame");
        Transform leftFlame = transform.Find("ExhaustSmoke").Find("LeftFlame");
        Transform middleFlame = transform.Find("ExhaustSmoke").Find("MiddleFlame");

        if (rightFlame != null)
        {
            rightFlame.gameObject.SetActive(true);
        }

        if (leftFlame != null)
        {
            leftFlame.gameObject.SetActive(true);
        }

        if (middleFlame != null)
        {
            middleFlame.gameObject.SetActive(true);
        }
    }

    public void hideExhaustFlame()
    {
        Transform rightFlame = transform.Find("ExhaustSmoke").Find("RightFlame");
        Transform leftFlame = transform.Find("ExhaustSmoke").Find("LeftFlame");
        Transform middleFlame = transform.Find("ExhaustSmoke").Find("MiddleFlame");

        if (rightFlame != null)
        {
            rightFlame.gameObject.SetActive(false);
        }

        if (leftFlame != null)
        {
            leftFlame.gameObject.SetActive(false);
        }

        if (middleFlame != null)
        {
            middleFlame.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs only from 40 km/h outside the garage. Two side rays push and yaw the car away from
    /// walls that are too close, and two forward diagonals add a small yaw away while steering.
    /// </summary>
    void drivingAssist()
    {
        if (currentSpeed < 40)
        {
            return;
        }

        if (GarageManager.ins.isGarage)
        {
            return;
        }
        // do raycast from the car, check if we are about to crash something on the way
        RaycastHit hit;
        // We use this so we won't bounce on an obstacle that resides on a different layer
        LayerMask layerMask = ~(1 << LayerMask.NameToLayer("Car"));
        Transform carTransform = GetComponent<Rigidbody>().transform;

        // calculate the length of ray when the speed changes
        float dist = 1.5f + currentSpeedF * 0.015f;
        // Side rays grow with speed: 100 km/h gives 3.0 m, and 3.5 m is reached near 133 km/h.
        dist = Mathf.Clamp(dist, 1.5f, 3.5f);

        Vector3 dir = transform.right * -1;
        Vector3 pos = transform.position + new Vector3(0f, 0.1f, 0f);

        Debug.DrawRay(pos, dir * dist, Color.green);

        float hitDist = 1.2f;
        if (Physics.Raycast(pos, dir, out hit, dist, layerMask.value))
        {
            if (hit.distance < hitDist)
            {
                // carTransform is this same transform, so the position moves on this line and
                // again further down. With a 3.0 m ray hitting at 0.8 m the target shift is 0.22 m
                // to the right, approached at deltaTime * 20.
                transform.position = Vector3.Lerp(carTransform.position, carTransform.position + carTransform.right * Math.Abs(dist - hit.distance) * 0.1f, Time.deltaTime * 20f);

                ParticleManager.ins.showParticleAtPosition(ParticleManager.ins.sparksHitSphereParticlePrefab, hit.point + transform.forward * 5f, Vector3.one);

                // The yaw target is 0.25 degree per metre of intrusion, turning away from the left
                // wall. The 2.2 m example gives 0.55 degree.
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, Mathf.Lerp(transform.eulerAngles.y, transform.eulerAngles.y + Math.Abs(dist - hit.distance) * 0.25f, Time.deltaTime * 30f), transform.eulerAngles.z);

                carTransform.position = Vector3.Lerp(carTransform.position, carTransform.position + carTransform.right * Math.Abs(dist - hit.distance) * 0.1f, Time.deltaTime * 20f);

            }
        }

        dir = transform.right;
        pos = transform.position + new Vector3(0f, 0.1f, 0f);

        Debug.DrawRay(pos, dir * dist, Color.green);

        if (Physics.Raycast(pos, dir, out hit, dist, layerMask.value))
        {
            if (hit.distance < hitDist)
            {
                // Mirror of the left case: a close hit on the right pushes the car left and yaws
                // it the other way.
                transform.position = Vector3.Lerp(carTransform.position, carTransform.position + carTransform.right * Math.Abs(dist - hit.distance) * -0.1f, Time.deltaTime * 20f);

                ParticleManager.ins.showParticleAtPosition(ParticleManager.ins.sparksHitSphereParticlePrefab, hit.point + transform.forward * 5f, Vector3.one);

                transform.eulerAngles = new Vector3(transform.eulerAngles.x, Mathf.Lerp(transform.eulerAngles.y, transform.eulerAngles.y - Math.Abs(dist - hit.distance) * 0.25f, Time.deltaTime * 30f), transform.eulerAngles.z);

                carTransform.position = Vector3.Lerp(carTransform.position, carTransform.position + (-carTransform.right) * Math.Abs(dist - hit.distance) * 0.1f, Time.deltaTime * 20f);

            }
        }

        dist = 3f + currentSpeedF * 0.0015f;
        // Diagonal rays are 3 m long, plus 0.0015 m per km/h, up to 5 m. At 200 km/h they reach
        // 3.3 m.
        dist = Mathf.Clamp(dist, 3f, 5f);
        // forward minus right, normalised, points 45 degrees ahead to the left. The ray starts 0.8
        // m ahead of the pivot.
        var leftDiagonal = (transform.forward - transform.right).normalized;
        pos = transform.position + new Vector3(0f, 0.1f, 0f) + transform.forward * 0.8f;

        Debug.DrawRay(pos, leftDiagonal * dist, Color.green);

        // Diagonal corrections apply only while steering. They yaw by 0.1 degree per metre between
        // the ray length and the hit distance.
        if (steeringInput != 0 && Physics.Raycast(pos, leftDiagonal, out hit, dist, layerMask.value))
        {
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, Mathf.Lerp(transform.eulerAngles.y, transform.eulerAngles.y + Math.Abs(dist - hit.distance) * 0.1f, Time.deltaTime * 30f), transform.eulerAngles.z);
        }

        dist = 3f + currentSpeedF * 0.0015f;
        dist = Mathf.Clamp(dist, 3f, 5f);
        var rightDiagonal = (transform.forward - (transform.right * -1)).normalized;
        pos = transform.position + new Vector3(0f, 0.1f, 0f) + transform.forward * 0.8f;

        Debug.DrawRay(pos, rightDiagonal * dist, Color.green);

        if (steeringInput != 0 && Physics.Raycast(pos, rightDiagonal, out hit, dist, layerMask.value))
        {
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, Mathf.Lerp(transform.eulerAngles.y, transform.eulerAngles.y - Math.Abs(dist - hit.distance) * 0.1f, Time.deltaTime * 30f), transform.eulerAngles.z);
        }
    }

    /// <summary>
    /// From 10 km/h outside the garage, and only while steering, any wheel slipping more than 0.01
    /// pulls the steering angle towards the direction the car is actually moving.
    /// </summary>
    private void tractionControl()
    {
        if (currentSpeed < 10)
        {
            return;
        }

        if (GarageManager.ins.isGarage)
        {
            return;
        }

        // if the angle is zero, there is no need to apply traction
        if (steeringInput == 0)
        {
            return;
        }

        bool skidding = false;

        // Calculate if we are skidding at any wheel
        for (int i = 0; i < m_WheelControllers.Length; i++)
        {
            if (m_WheelControllers[i].totalSlip > 0.01f)
            { // car is skidding

                skidding = true;
                break;
            }
        }

        if (skidding)
        {
            bTraction = true;
            Vector3 vel = GetComponent<Rigidbody>().velocity.normalized;
            Vector3 newDir = transform.InverseTransformPoint(transform.position + vel * 1f);
            // Sideways share of travel times maxAngle: moving 30 degrees right of the nose gives x
            // / magnitude 0.5, so 15 degrees with maxAngle 30.
            float newAngle = newDir.x / newDir.magnitude * maxAngle;

            // Higher drive modes correct faster. Mode 8 gives weight 18, about 30% of the gap per
            // frame at 60 fps, and Lerp caps the factor at 1.
            float weight = 2f + driveMode * 2;
            steeringInput = Mathf.Lerp(steeringInput, newAngle, Time.deltaTime * weight);

            return;
        }

        bTraction = false;
    }

    public void OnDriveModeChanged()
    {
        // Call after the DriveMode preference changes, because driveMode is otherwise read only in
        // init.
        driveMode = PlayerPrefs.GetFloat("DriveMode", 8f);
    }

    void OnTriggerEnter(Collider other)
    {
        // block trigger calls when in AI car mode
        if (isAI)
        {
            return;
        }

        if (CarGameManager.ins.gameState != CarGameManager.GameState.Running)
        {
            return;
        }

        // Entering an object named TileZone asks RoadGenerator for the next road tile.
        if (other.transform.name.Equals("TileZone"))
        {
            RoadGenerator.ins.createTile();
        } else if (other.transform.GetComponent<Collectible>() != null)
        {
            // another Collectible on the road!
            Collectible collectible = other.transform.GetComponent<Collectible>();
            GarageManager.ins.addCoins(collectible.coins, true);
            // Destroy is deferred to the end of the frame, so the collectible's transform and
            // speedBoost can still be read below.
            Destroy(other.transform.gameObject);
            ParticleManager.ins.showParticleAtPosition(ParticleManager.ins.starBurstParticlePrefab, other.transform.position + other.transform.forward * 7f + other.transform.up * 1f, Vector3.one);
            // Multiplies velocity by 1 + speedBoost, so a boost of 0.1 makes the car 10% faster.
            carRigidbody.velocity *= (1 + other.transform.GetComponent<Collectible>().speedBoost);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Ignores contacts reported against the car's own transform.
        if (collision.transform == transform)
        {
            return;
        }

        // Zombie collectibles hit above 10 km/h pay coins once, if not already dead, and are
        // launched and killed. Other collectibles do nothing here.
        if (collision.transform.GetComponent<Collectible>() != null && currentSpeed > 10)
        {
            var collectible = collision.transform.GetComponent<Collectible>();

            if (collectible.isZombie)
            {
                if (!collectible.GetComponent<ZombieController>().bDead)
                {
                    GarageManager.ins.addCoins(collectible.coins, false);
                    SoundManager.ins.playSound(SoundManager.ins.zombieHitSound);
                }
                collectible.transform.GetComponent<Rigidbody>().isKinematic = false;
                Vector3 collisionDir = collectible.transform.position - transform.position;

                float launchImpulse = currentSpeed * 0.05f;
                // Launch strength is 0.05 per km/h, clamped to 2..12. 100 km/h gives 5, and 240
                // km/h or more gives 12.
                launchImpulse = Mathf.Clamp(launchImpulse, 2f, 12f);

                collectible.transform.GetComponent<Rigidbody>().AddForce(collectible.transform.up * launchImpulse, ForceMode.Impulse);
                // collisionDir is not normalised, so bodies whose centre is farther from the car
                // receive a larger sideways push.
                collectible.transform.GetComponent<Rigidbody>().AddForceAtPosition(collisionDir * launchImpulse, collision.GetContact(0).point, ForceMode.Impulse);
                ParticleManager.ins.showParticleAtPosition(ParticleManager.ins.bloodParticle, collision.transform.position + transform.forward * 15f, Vector3.one);
                ParticleManager.ins.showParticleAtPosition(ParticleManager.ins.bloodParticle, collision.transform.position + transform.forward * 7f, Vector3.one);
                collectible.transform.GetComponent<ZombieController>().die();
                // The zombie body remains for 15 s before it is destroyed.
                Destroy(collectible.transform.gameObject, 15f);
            }
        } else if (collision.transform.GetComponent<Obstacle>() != null && currentSpeed > 10)
        {
            SoundManager.ins.playSound(SoundManager.ins.crashSound);
            // Hitting an obstacle above 10 km/h ends the level with a crash sound.
            CarGameManager.ins.gameState = CarGameManager.GameState.LevelFailed;
        } else if (collision.GetContact(0).point.y >= transform.position.y + 0.2f && currentSpeed > 50)
        {
            SoundManager.ins.playSound(SoundManager.ins.crashSound);
            CarGameManager.ins.gameState = CarGameManager.GameState.LevelFailed;
        }
    }
}
