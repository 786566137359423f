/*
 * Builds the scene the example plays: it creates the named objects, adds their components and
 * writes the scripts' private serialized fields through Engine.Set, while Enter delivers a trigger
 * contact and Run advances time. Build it before Engine.Play, which sends Awake and OnEnable to
 * the behaviours added after Engine.Clear.
 */
using UnityEngine;
using System.Collections.Generic;

// 호스트(Unity 에디터의 씬 파일) 역할: 스크립트가 이름으로 찾는 오브젝트들을 만들고 직렬화 필드를 설정한다.
public class Scene
{
    public readonly GameObject car, carBody, blackB, wheel, greenA, zone1, zone2, trafficLight, start, signCheck, wall;
    
    public Scene()
    {
        Engine.Clear();
        
        // 플레이어 차량: 충돌 감지는 자식 오브젝트에서
        car = Make("Car", new Vector3(0f, 0f, -20f));
        car.AddComponent<Rigidbody>();
        // Enter passes this collider, and the triggers compare its gameObject with the car.
        car.AddComponent<BoxCollider>();
        car.AddComponent<VehicleController>();
        carBody = Make("CarBody", car.transform.position);
        carBody.transform.SetParent(car.transform);
        carBody.AddComponent<CollisionDetector>();
        
        // 이동 대상 차량: 1은 VehicleController와 바퀴, 2는 VehicleController 없이
        blackB = Make("Samurai_Black_B", new Vector3(10f, 0f, 0f));
        // A -90 degree turn about up makes transform.forward (-1, 0, 0), so this vehicle faces
        // from x 10 toward the light at x 3.
        blackB.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.up);
        blackB.AddComponent<Rigidbody>();
        blackB.AddComponent<VehicleController>();
        wheel = Make("Wheel", blackB.transform.position);
        wheel.transform.SetParent(blackB.transform);
        wheel.AddComponent<Rigidbody>().isKinematic = true;
        wheel.AddComponent<WheelCollider>();
        greenA = Make("Samurai_Green_A", new Vector3(-10f, 0f, 5f));
        greenA.AddComponent<Rigidbody>();
        greenA.AddComponent<BoxCollider>();
        
        trafficLight = Make("PREFAB_trafficLight-2B_1", new Vector3(3f, 0f, 0f));
        trafficLight.AddComponent<TrafficLight>();
        
        start = Make("start", new Vector3(0f, 0f, -15f));
        start.AddComponent<BoxCollider>().isTrigger = true;
        Engine.Set(start.AddComponent<SingleColliderTimer>(), "targetObject", car);
        
        signCheck = Make("TrafficSignCheck", new Vector3(0f, 0f, 2f));
        signCheck.AddComponent<BoxCollider>().isTrigger = true;
        TrafficViolationDetector detector = signCheck.AddComponent<TrafficViolationDetector>();
        // Must be set before the car enters; the light is read only when the entering object
        // matches targetVehicle.
        Engine.Set(detector, "trafficLight", trafficLight.GetComponent<TrafficLight>());
        Engine.Set(detector, "targetVehicle", car);
        
        wall = Make("Wall", new Vector3(0f, 0f, 30f));
        wall.AddComponent<BoxCollider>();
        
        // 트리거 구역 두 개: 첫 번째는 두 번째를 연동 트리거로 가지고 정해진 시간만 이동시킨다.
        // 두 번째는 콜라이더 없이 시작하고 기본값대로 무한 직진시킨다.
        zone2 = MakeZone("TriggerZone_B", new Vector3(0f, 0f, -5f), null);
        zone1 = MakeZone("TriggerZone_A", new Vector3(0f, 0f, -8f), zone2);
        // Engine.Set throws MissingFieldException when neither the class nor its base classes have
        // a field by this name.
        Engine.Set(zone1.GetComponent<ObjectTriggerDualVehicleMovement>(), "infiniteMovement", false);
        BoxCollider box = zone1.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1f, 0f);
        // With the zone at (0, 0, -8) and no rotation, the box spans x -3 to 3, y 0 to 2 and z -9
        // to -7.
        box.size = new Vector3(6f, 2f, 2f);
        
        Make("ObjectResetManager", Vector3.zero).AddComponent<ObjectResetManager>();
        Engine.Set(Make("Initialized", Vector3.zero).AddComponent<AllObjectList>(), "allObjects",
            new List<GameObject> { car, blackB, greenA });
    }
    
    /// <summary>
    /// Call only after trafficLight exists, because its component is read here; the two zones
    /// differ only in other, which is the linked zone or null.
    /// </summary>
    GameObject MakeZone(string name, Vector3 position, GameObject other)
    {
        GameObject zone = Make(name, position);
        ObjectTriggerDualVehicleMovement trigger = zone.AddComponent<ObjectTriggerDualVehicleMovement>();
        Engine.Set(trigger, "triggerObject", car);
        Engine.Set(trigger, "targetVehicle1", blackB);
        Engine.Set(trigger, "targetVehicle2", greenA);
        Engine.Set(trigger, "targetTrafficLight", trafficLight.GetComponent<TrafficLight>());
        Engine.Set(trigger, "otherTriggerObject", other);
        return zone;
    }
    
    public static GameObject Make(string name, Vector3 position)
    {
        GameObject obj = new GameObject(name);
        obj.transform.position = position;
        return obj;
    }
    
    // 물리 엔진이 하던 접촉 전달
    public static void Enter(GameObject zone, GameObject other)
    {
        // GetComponent checks only the object itself, so blackB, whose only collider is on its
        // wheel, would send null.
        zone.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
    }
    
    // 초당 60프레임으로 진행
    public static void Run(float seconds)
    {
        // Frames are seconds × 60, rounded: from time zero, Run(0.1f) runs 6 frames of 1/60 s and,
        // within them, 5 fixed steps of 0.02 s.
        for (int i = 0; i < System.Math.Round(seconds * 60f); i++)
        {
            Engine.Frame(1f / 60f);
        }
    }
}
