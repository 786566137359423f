using UnityEngine;

// Unity 대신 씬을 재생하는 호스트이자 플레이어: 접촉은 물리 엔진처럼 SendMessage로 전달한다.
Scene scene = new Scene();
Engine.Play();
Scene.Run(0.1f);
Report("시작");

// 플레이어 차량이 출발선을 지난다
scene.car.GetComponent<VehicleController>().SetControl(4f, 0f, false);
Scene.Enter(scene.start, scene.car);
Scene.Run(2f);

// 다른 오브젝트가 먼저 트리거 구역에 들어온다 (무시)
Scene.Enter(scene.zone1, scene.greenA);
Scene.Run(0.5f);
Report("다른 오브젝트 진입 후");

// 플레이어 차량이 트리거 구역에 들어온다
Scene.Enter(scene.zone1, scene.car);
Scene.Run(4f);
Report("트리거 4초 후");

// 적색 신호에 신호위반 구역을 지나고, 벽에 부딪히고, 출발선을 다시 지난다
Scene.Enter(scene.signCheck, scene.car);
scene.carBody.SendMessage("OnCollisionEnter", new Collision(scene.wall));
Scene.Enter(scene.start, scene.car);
Scene.Run(0.5f);
Report("R 전");

Engine.PressKey(KeyCode.R);
Scene.Run(1f);
Report("R 후");

// 리셋 후 다시 트리거
scene.car.GetComponent<VehicleController>().SetControl(4f, 0f, false);
Scene.Enter(scene.zone1, scene.car);
Scene.Run(4f);
Report("다시 트리거 4초 후");

Engine.DrawGizmos();

void Report(string title)
{
    System.Console.WriteLine($"== {title}: Car {scene.car.transform.position}, Samurai_Black_B {scene.blackB.transform.position}, " +
        $"Samurai_Green_A {scene.greenA.transform.position}, 신호 단계 {scene.trafficLight.GetComponent<TrafficLight>().currentLight}, " +
        $"타이머 {Engine.Get(scene.start.GetComponent<SingleColliderTimer>(), "elapsedTime"):F2}초, " +
        $"충돌 {Engine.Get(scene.carBody.GetComponent<CollisionDetector>(), "collisionCount")}회, " +
        $"신호위반 {Engine.Get(scene.signCheck.GetComponent<TrafficViolationDetector>(), "violationCount")}회, " +
        $"TriggerZone_B 활성 {scene.zone2.activeSelf}");
}
