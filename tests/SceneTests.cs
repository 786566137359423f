/*
 * Drives a shared sample scene through the engine's play loop and checks the zone-triggered
 * vehicle movement, the traffic light, the driving controller, the timer, the detectors and the R
 * reset. Each test builds its own Scene, calls Play to start the engine, and then feeds it trigger
 * entries, key presses and timed runs. Results are checked through positions, active flags and
 * fields read by name. The helpers compare positions within a tolerance and capture console output
 * so that logged errors and gizmo drawing can be asserted.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// 모든 테스트가 엔진의 정적 상태를 공유하므로 병렬 실행하지 않는다.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 예제와 같은 씬(Scene)을 재생하며 각 작업과 규칙을 확인한다.
public class SceneTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a fresh scene.
    /// </summary>
    private readonly Scene scene = new Scene();
    
    private static ObjectTriggerDualVehicleMovement Zone(GameObject zone) => zone.GetComponent<ObjectTriggerDualVehicleMovement>();
    
    /// <summary>
    /// Reads a field by its name through Engine.Get, so tests can check fields the components do
    /// not expose.
    /// </summary>
    private static object Get(Component component, string field) => Engine.Get(component, field);
    
    private static void At(GameObject obj, float x, float y, float z)
    {
        Vector3 p = obj.transform.position;
        // Adding the target times -1 gives the offset from it. For example, (9.9, 0, 0) against
        // (10, 0, 0) is off by 0.1, which passes the 0.3 tolerance.
        Assert.True((p + new Vector3(x, y, z) * -1f).magnitude < 0.3f, $"{obj.name}: {p}, expected ({x}, {y}, {z})");
    }
    
    private static string Capture(Action action)
    {
        StringWriter writer = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(writer);
        // The finally block puts Console.Out back even if the action throws, so later tests still
        // write to the real console.
        try { action(); } finally { Console.SetOut(console); }
        return writer.ToString();
    }
    
    private void Play()
    {
        Engine.Play();
        // Every test starts 0.1 seconds into play, which the timing tests below take into account.
        Scene.Run(0.1f);
    }
    
    [Fact]
    public void SetUp_TakesOwnObjectAsTriggerCollider_AndSwitchesOffAZoneWithoutVehicles()
    {
        // A zone with a trigger object but no target vehicles should log an error and switch
        // itself off during Play.
        ObjectTriggerDualVehicleMovement empty = Scene.Make("EmptyZone", Vector3.zero).AddComponent<ObjectTriggerDualVehicleMovement>();
        Engine.Set(empty, "triggerObject", scene.car);
        string log = Capture(Play);
        
        // Zone2 has no trigger collider assigned, so it uses its own object, and that object gets
        // a trigger BoxCollider.
        Assert.Same(scene.zone2, Get(Zone(scene.zone2), "triggerCollider"));
        Assert.IsType<BoxCollider>(scene.zone2.GetComponent<Collider>());
        Assert.True(scene.zone2.GetComponent<Collider>().isTrigger);
        Assert.True(scene.zone1.GetComponent<Collider>().isTrigger);
        Assert.Contains("Error: ObjectTriggerDualVehicleMovement: 대상 차량이 하나도 설정되지 않았습니다.", log);
        Assert.False(empty.enabled);
    }
    
    [Fact]
    public void Activation_ByTheCarOnly_MovesBothVehicles_HoldsTheLight_SwitchesOffTheOtherZone_AndIgnoresLaterEntries()
    {
        Zone(scene.zone1).InitializeComponent(); // 플레이 전 에디터 도구의 호출은 지속 시간을 그대로 둔다
        Play();
        // GreenA is not the trigger object, so its entry starts nothing and blackB stays at its
        // start position of (10, 0, 0).
        Scene.Enter(scene.zone1, scene.greenA);
        Scene.Run(0.5f);
        At(scene.blackB, 10f, 0f, 0f);
        Assert.True(scene.zone2.activeSelf);
        
        Scene.Enter(scene.zone1, scene.car);
        Scene.Run(1f);
        Assert.False(scene.zone2.activeSelf);
        
        // 다른 구역 진입과, 전역 상태가 풀려도 이동 중인 구역의 재진입은 무시
        scene.zone2.SetActive(true);
        Scene.Enter(scene.zone2, scene.car);
        ObjectTriggerDualVehicleMovement.ResetGlobalTrigger();
        Scene.Enter(scene.zone1, scene.car);
        // 360 frames of 1/60 second make six seconds, and the light must stay on phase 2 for every
        // one of them while the vehicles move.
        for (int frame = 0; frame < 360; frame++)
        {
            Engine.Frame(1f / 60f);
            Assert.Equal(2, scene.trafficLight.GetComponent<TrafficLight>().currentLight);
        }
        At(scene.blackB, -5f, 0f, 0f);   // VehicleController: 5 유닛/초 × 3초, 차량 forward(-x) 방향
        // GreenA starts at z = 5, so 16 units of travel bring it to z = 21.
        At(scene.greenA, -10f, 0f, 21f); // Rigidbody: 8 유닛/초 × 2초
    }
    
    [Fact]
    public void Activation_WithoutOtherTriggerObject_SwitchesOffEveryOtherZone_AndMovesABareVehicleOnWithInfiniteMovement()
    {
        GameObject bare = Scene.Make("Bare", Vector3.zero);
        // The target is replaced with an object that has no vehicle components before play, so the
        // zone's plain movement path is what runs.
        Engine.Set(Zone(scene.zone2), "targetVehicle1", bare);
        Play();
        Scene.Enter(scene.zone2, scene.car);
        Scene.Run(4f);
        
        Assert.False(scene.zone1.activeSelf);
        At(bare, 0f, 0f, 20f);   // 무한 직진: 5 유닛/초 × 4초, 지속 시간 3초를 넘어 계속
    }
    
    [Fact]
    public void Stop_HaltsVehiclesPartWay_HoldsWheelBrakesForThreeFixedSteps_ThenClearsFlags()
    {
        Play();
        Scene.Enter(scene.zone1, scene.car);
        Scene.Run(1f);
        ObjectTriggerDualVehicleMovement zone = Zone(scene.zone1);
        zone.StopVehicleMovement();
        Vector3 black = scene.blackB.transform.position, green = scene.greenA.transform.position;
        WheelCollider wheel = scene.wheel.GetComponent<WheelCollider>();
        // The brakes apply at once when stopping. By 0.1 seconds later they are released, but
        // isMoving is still true and zone2 stays off.
        Assert.Equal(10000f, wheel.brakeTorque);
        
        Scene.Run(0.1f);
        Assert.Equal(0f, wheel.brakeTorque);
        Assert.True((bool)Get(zone, "isMoving"));
        Assert.False(scene.zone2.activeSelf);
        
        Scene.Run(1f);
        At(scene.blackB, black.x, black.y, black.z);
        At(scene.greenA, green.x, green.y, green.z);
        // BlackB starts at x = 10 and drives toward -x, so a value between 0 and 9 shows that it
        // moved at least 1 unit and then stopped before finishing.
        Assert.InRange(black.x, 0f, 9f);
        Assert.False((bool)Get(zone, "isMoving"));
        Assert.False((bool)Get(zone, "isTriggered"));
        Assert.False((bool)Get(zone, "shouldStopMoving"));
        // Once the stop completes, the flags are cleared and the other zone is switched back on.
        Assert.True(scene.zone2.activeSelf);
    }
    
    [Fact]
    public void SwitchingAZoneOff_HaltsItsVehicles()
    {
        Play();
        Scene.Enter(scene.zone1, scene.car);
        Scene.Run(1f);
        // Deactivating the zone while it is moving must freeze both vehicles where they are.
        scene.zone1.SetActive(false);
        Vector3 black = scene.blackB.transform.position, green = scene.greenA.transform.position;
        
        Scene.Run(1f);
        At(scene.blackB, black.x, black.y, black.z);
        At(scene.greenA, green.x, green.y, green.z);
    }
    
    [Fact]
    public void Gizmos_DrawTheZoneBoxInTheColliderSpace_AndPutTheMatrixBack()
    {
        Play();
        string drawn = Capture(Engine.DrawGizmos);
        
        // The zone box is drawn in the collider's space. The sphere sits at blackB's start
        // position and the line runs from the car's start position at z = -20.
        Assert.Contains("WireCube center (0.00, 1.00, -8.00) size (6.00, 2.00, 2.00)", drawn);
        Assert.Contains("WireSphere center (10.00, 0.00, 0.00) radius 0.5", drawn);
        Assert.Contains("Line (0.00, 0.00, -20.00) to (0.00, 0.00, -8.00)", drawn);
    }
    
    [Fact]
    public void Reset_ByR_PutsTheSceneBackAsItStarted()
    {
        Play();
        VehicleController car = scene.car.GetComponent<VehicleController>();
        car.SetControl(10f, 0f, false);
        Scene.Enter(scene.start, scene.car);
        Scene.Enter(scene.zone1, scene.car);
        Scene.Run(1f);
        Scene.Enter(scene.signCheck, scene.car);
        scene.carBody.SendMessage("OnCollisionEnter", new Collision(scene.wall));
        car.vehicleMove = false;
        Rigidbody aiBody = scene.blackB.GetComponent<Rigidbody>();
        // This damping value is set before the reset. After the reset the body holds 10 only for a
        // moment and then returns to this 0.3.
        aiBody.linearDamping = 0.3f;
        
        Engine.PressKey(KeyCode.R);
        Scene.Run(0.05f);
        Assert.Equal(10f, aiBody.linearDamping);
        Scene.Run(1f);
        
        At(scene.car, 0f, 0f, -20f);
        At(scene.blackB, 10f, 0f, 0f);
        At(scene.greenA, -10f, 0f, 5f);
        Assert.Equal(0.3f, aiBody.linearDamping);
        Assert.True(car.vehicleMove);
        Assert.True(scene.zone2.activeSelf);
        TrafficLight light = scene.trafficLight.GetComponent<TrafficLight>();
        Assert.Equal(0, light.currentLight);
        Assert.Equal(new[] { 5f, 2f, 5f }, light.lightDuration);
        Assert.Equal(0f, Get(scene.start.GetComponent<SingleColliderTimer>(), "elapsedTime"));
        Assert.Equal(0, Get(scene.signCheck.GetComponent<TrafficViolationDetector>(), "violationCount"));
        Assert.Equal(0, Get(scene.carBody.GetComponent<CollisionDetector>(), "collisionCount"));
        
        Scene.Enter(scene.zone1, scene.car);
        Scene.Run(1f);
        // After the reset a new car entry moves blackB 5 units in one second again, from 10 to 5,
        // and turns zone2 off, so the reset also cleared the trigger state.
        At(scene.blackB, 5f, 0f, 0f);
        Assert.False(scene.zone2.activeSelf);
    }
    
    [Fact]
    public void TrafficLight_RunsEachPhaseForItsDurationInTurn()
    {
        TrafficLight light = scene.trafficLight.GetComponent<TrafficLight>();
        Play();
        // With the 0.1 seconds from Play, 4.9 seconds have passed, which is still inside the
        // 5-second first phase. The next 0.2 seconds reach 5.1.
        Scene.Run(4.8f);
        Assert.Equal(0, light.currentLight);
        Scene.Run(0.2f);
        Assert.Equal(1, light.currentLight);
        Scene.Run(2f);
        Assert.Equal(2, light.currentLight);
        Scene.Run(5f);
        Assert.Equal(0, light.currentLight);
    }
    
    [Fact]
    public void VehicleController_DrivesCoastsBrakesAndStops()
    {
        VehicleController car = scene.car.GetComponent<VehicleController>();
        Play();
        car.SetControl(10f, 0f, false);
        Scene.Run(1f);
        // A throttle of 10 moves the car from z = -20 to z = -10 in one second, so it travels 10
        // units per second.
        At(scene.car, 0f, 0f, -10f);
        car.SetControl(0f, 0f, false);   // 관성 진행
        Scene.Run(1f);
        At(scene.car, 0f, 0f, 0f);
        car.SetControl(10f, 0f, true);   // 브레이크
        Scene.Run(1f);
        // Braking holds the car in place even though the throttle is still set.
        At(scene.car, 0f, 0f, 0f);
        
        car.vehicleMove = false;
        car.SetControl(10f, 0f, false);
        Scene.Run(1f);
        At(scene.car, 0f, 0f, 0f);
        car.vehicleMove = true;
        car.SetControl(10f, 90f, false); // 초당 90도 조향
        Scene.Run(1f);
        // Steering at 90 degrees per second for one second turns the car's forward direction from
        // +z to +x.
        Assert.True(scene.car.transform.forward.x > 0.99f);
        
        car.EmergencyStop();
        Vector3 stopped = scene.car.transform.position;
        Scene.Run(1f);
        At(scene.car, stopped.x, stopped.y, stopped.z);
    }
    
    [Fact]
    public void Timer_StartsOnTheCarsFirstEntry_StopsOnTheNext_AndInitTimerClearsIt()
    {
        SingleColliderTimer timer = scene.start.GetComponent<SingleColliderTimer>();
        Play();
        Scene.Enter(scene.start, scene.greenA);
        Scene.Run(1f);
        Assert.Equal(0f, Get(timer, "elapsedTime"));
        Scene.Enter(scene.start, scene.car);
        // The car's first entry starts the timer and its second entry one second later stops it,
        // so the next two seconds add nothing to the 1 second recorded.
        Scene.Run(1f);
        Scene.Enter(scene.start, scene.car);
        Scene.Run(2f);
        Assert.Equal(1f, (float)Get(timer, "elapsedTime"), 0.05f);
        
        Scene.Enter(scene.start, scene.car);
        Scene.Run(1f);
        // The third entry restarted the timer, and initTimer clears it to 0. It stays at 0 for the
        // following second.
        timer.initTimer();
        Scene.Run(1f);
        Assert.Equal(0f, Get(timer, "elapsedTime"));
    }
    
    [Fact]
    public void Detectors_CountViolationsOnRedOnly_AndEveryCollision()
    {
        TrafficViolationDetector detector = scene.signCheck.GetComponent<TrafficViolationDetector>();
        Play();
        Scene.Enter(scene.signCheck, scene.car);
        // Entries at 0.1 seconds (phase 0) and at 5.1 seconds (phase 1) are not counted. At 7.1
        // seconds the light is on phase 2 and only the car's entry counts.
        Scene.Run(5f);
        Scene.Enter(scene.signCheck, scene.car);
        Assert.Equal(0, Get(detector, "violationCount"));
        Scene.Run(2f);
        Scene.Enter(scene.signCheck, scene.greenA);
        Scene.Enter(scene.signCheck, scene.car);
        Assert.Equal(1, Get(detector, "violationCount"));
        
        scene.carBody.SendMessage("OnCollisionEnter", new Collision(scene.wall));
        // Collisions are counted whatever object is hit, whether the wall or a vehicle.
        scene.carBody.SendMessage("OnCollisionEnter", new Collision(scene.greenA));
        Assert.Equal(2, Get(scene.carBody.GetComponent<CollisionDetector>(), "collisionCount"));
    }
}
