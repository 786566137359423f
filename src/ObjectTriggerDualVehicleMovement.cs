using UnityEngine;
using System.Collections;

public class ObjectTriggerDualVehicleMovement : MonoBehaviour
{
    [Header("트리거 설정")]
    [SerializeField] private GameObject triggerObject;            // 트리거를 활성화하는 오브젝트
    [SerializeField] private GameObject triggerCollider;          // 콜라이더가 설정된 오브젝트
    [SerializeField] private bool canTriggerMultipleTimes = false; // 여러 번 트리거 가능 여부
    [SerializeField] private float triggerCooldown = 1.0f;        // 재트리거 시 대기 시간
    [SerializeField] private bool disableOtherTrigger = true;     // 다른 트리거 오브젝트 비활성화 여부
    
    [Header("연동 트리거 설정")]
    [SerializeField] private GameObject otherTriggerObject;       // 비활성화할 다른 트리거 오브젝트
    
    [Header("첫 번째 차량 설정")]
    [SerializeField] private GameObject targetVehicle1;           // 이동시킬 첫 번째 차량 오브젝트
    [SerializeField] private float vehicle1MoveSpeed = 5f;        // 첫 번째 차량 이동 속도
    [SerializeField] private float vehicle1MoveDuration = 3f;     // 첫 번째 차량 이동 지속 시간 (초)
    
    [Header("두 번째 차량 설정")]
    [SerializeField] private GameObject targetVehicle2;           // 이동시킬 두 번째 차량 오브젝트
    [SerializeField] private float vehicle2MoveSpeed = 8f;        // 두 번째 차량 이동 속도
    [SerializeField] private float vehicle2MoveDuration = 2f;     // 두 번째 차량 이동 지속 시간 (초)
    
    [Header("공통 설정")]
    [SerializeField] private bool infiniteMovement = true;        // 무한 직진 여부
    
    [Header("신호등 설정")]
    [SerializeField] private TrafficLight targetTrafficLight;     // 실행시 변경할 신호등
    
    [Header("디버깅")]
    [SerializeField] private bool debugMode = false;              // 디버그 메시지 표시 모드
    
    // 전역 트리거 상태 추적
    private static bool globalTriggered = false;
    
    // 트리거 및 이동 상태 추적
    private bool isTriggered = false;                             // 이미 트리거되었는지 여부
    private bool isMoving = false;                                // 현재 이동 중인지 여부
    private bool shouldStopMoving = false;                        // 정지 명령 플래그
    
    // 차량 컨트롤러
    private VehicleController vehicleController1;                 // 첫 번째 차량 컨트롤러
    private VehicleController vehicleController2;                 // 두 번째 차량 컨트롤러
    
    // 트리거 감지를 위한 콜라이더
    private Collider colliderComponent;
    
    // 이동 코루틴 참조 저장
    private Coroutine currentMovementCoroutine;
    
    // 초기값 저장
    private float initialVehicle1Duration;
    private float initialVehicle2Duration;
    private bool initialDurationsSaved = false;                   // Start에서 초기값을 저장했는지 여부
    private int triggerObjectId = -1;
    
    public void Start()
    {
        // 초기값 저장
        initialVehicle1Duration = vehicle1MoveDuration;
        initialVehicle2Duration = vehicle2MoveDuration;
        initialDurationsSaved = true;
        
        InitializeComponent();
    }
    
    /// <summary>
    /// This can be called again from outside to reset state and reread references. Outside play
    /// mode it only resets the flags, and the durations once Start has saved them.
    /// </summary>
    public void InitializeComponent()
    {
        // 상태 초기화
        isTriggered = false;
        isMoving = false;
        shouldStopMoving = false;
        triggerObjectId = -1; // 초기화
        
        // Duration 초기화 (Start 전에는 저장된 초기값이 없으므로 그대로 둔다)
        if (initialDurationsSaved)
        {
            vehicle1MoveDuration = initialVehicle1Duration;
            vehicle2MoveDuration = initialVehicle2Duration;
        }
        
        if (debugMode)
        {
            Debug.Log($"[Opus4] InitializeComponent - 초기화 시작. GameObject: {gameObject.name}");
        }
        
        // 플레이 모드에서만 실행
        if (!Application.isPlaying)
            return;
            
        ValidateReferences();
        
        // triggerObject의 ID 저장
        if (triggerObject != null)
        {
            triggerObjectId = triggerObject.GetInstanceID();
            if (debugMode)
            {
                Debug.Log($"[Opus4] 트리거 오브젝트 ID 저장: {triggerObjectId}, 오브젝트명: {triggerObject.name}");
            }
        }
        
        if (debugMode)
        {
            Debug.Log($"[Opus4] 초기화 완료 - Vehicle1 Speed: {vehicle1MoveSpeed}, Vehicle2 Speed: {vehicle2MoveSpeed}");
        }
    }
    
    void Awake()
    {
        // 전역 상태 초기화
        globalTriggered = false;
    }
    
    void OnEnable()
    {
        if (debugMode)
        {
            Debug.Log($"[Opus4] OnEnable 호출됨 - GameObject: {gameObject.name}");
        }
        
        // 비활성화 후 다시 활성화될 때 상태 초기화
        isTriggered = false;
        isMoving = false;
        shouldStopMoving = false;
        
        // 재활성화 시 초기화 실행
        if (Application.isPlaying)
        {
            ValidateReferences();
            
            // triggerObject의 ID 다시 저장
            if (triggerObject != null)
            {
                triggerObjectId = triggerObject.GetInstanceID();
            }
            
            if (debugMode)
            {
                Debug.Log($"[Opus4] OnEnable - 상태 초기화 완료");
                Debug.Log($"[Opus4] OnEnable - globalTriggered: {globalTriggered}, isTriggered: {isTriggered}, isMoving: {isMoving}");
            }
        }
    }
    
    void OnDisable()
    {
        // 모든 코루틴 중지
        StopAllCoroutines();
        // A stopped coroutine cannot be resumed, so the handle is dropped as well.
        currentMovementCoroutine = null;
        
        // 오브젝트가 비활성화될 때 차량 제어 해제
        if (targetVehicle1 != null)
        {
            if (vehicleController1 != null)
            {
                // SetControl(0, 0, false) releases the drive input. The velocities below are
                // cleared separately, because the inputs alone leave the body coasting.
                vehicleController1.SetControl(0, 0, false);
            }
            
            Rigidbody rb = targetVehicle1.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }
        
        if (targetVehicle2 != null)
        {
            if (vehicleController2 != null)
            {
                vehicleController2.SetControl(0, 0, false);
            }
            
            Rigidbody rb = targetVehicle2.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }
    }
    
    void ValidateReferences()
    {
        if (triggerObject == null)
        {
            Debug.LogError("ObjectTriggerDualVehicleMovement: 트리거할 오브젝트가 설정되지 않았습니다.");
        }
        
        if (triggerCollider == null)
        {
            // With no collider object assigned, this GameObject serves as the trigger zone.
            triggerCollider = gameObject;
            Debug.Log("ObjectTriggerDualVehicleMovement: 트리거 콜라이더가 설정되지 않아 현재 오브젝트를 사용합니다.");
        }
        
        // 트리거 콜라이더 확인
        colliderComponent = triggerCollider.GetComponent<Collider>();
        if (colliderComponent == null)
        {
            // OnTriggerEnter needs a collider on this GameObject to receive trigger events.
            colliderComponent = triggerCollider.AddComponent<BoxCollider>();
            Debug.Log("ObjectTriggerDualVehicleMovement: 트리거 콜라이더에 콜라이더 컴포넌트가 없어서 BoxCollider를 추가했습니다.");
        }
        
        // 트리거가 아니면 트리거로 설정
        if (!colliderComponent.isTrigger)
        {
            colliderComponent.isTrigger = true;
            Debug.Log("ObjectTriggerDualVehicleMovement: 콜라이더를 트리거로 설정했습니다.");
        }
        
        // 두 차량 중 적어도 하나는 설정되어 있는지 확인
        if (targetVehicle1 == null && targetVehicle2 == null)
        {
            Debug.LogError("ObjectTriggerDualVehicleMovement: 대상 차량이 하나도 설정되지 않았습니다.");
            // With no vehicles there is nothing to move, so the whole component turns itself off.
            enabled = false;
        }
        
        // 차량 컨트롤러 확인
        if (targetVehicle1 != null)
        {
            vehicleController1 = targetVehicle1.GetComponent<VehicleController>();
        }
        
        if (targetVehicle2 != null)
        {
            vehicleController2 = targetVehicle2.GetComponent<VehicleController>();
        }
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (debugMode)
        {
            Debug.Log($"[Opus4] OnTriggerEnter - 충돌 오브젝트: {other.gameObject.name}, ID: {other.gameObject.GetInstanceID()}");
        }
        
        // 이미 다른 트리거가 작동했으면 무시
        if (globalTriggered)
        {
            if (debugMode)
            {
                Debug.Log($"[Opus4] 이미 다른 트리거가 작동했으므로 무시합니다. globalTriggered: {globalTriggered}");
            }
            return;
        }
        
        // GameObject가 비활성화 상태면 무시
        if (!gameObject.activeSelf)
        {
            if (debugMode)
            {
                Debug.Log($"[Opus4] GameObject가 비활성화 상태이므로 무시합니다.");
            }
            return;
        }
        
        // 이미 트리거되었거나 아직 이동 중이면 무시
        if (isMoving || (isTriggered && !canTriggerMultipleTimes))
        {
            if (debugMode)
            {
                Debug.Log($"[Opus4] 트리거 무시 - isMoving: {isMoving}, isTriggered: {isTriggered}, canTriggerMultipleTimes: {canTriggerMultipleTimes}");
            }
            return;
        }
        
        // 오브젝트 고유 ID를 사용하여 진짜 씬의 오브젝트인지 확인
        if (triggerObjectId != -1 && other.gameObject.GetInstanceID() == triggerObjectId)
        {
            if (debugMode)
            {
                Debug.Log($"[Opus4] ★★★ 트리거 활성화! ★★★");
                Debug.Log($"[Opus4] 트리거 전 Speed - Vehicle1: {vehicle1MoveSpeed}, Vehicle2: {vehicle2MoveSpeed}");
            }
            
            // 전역 트리거 상태 설정
            globalTriggered = true;
            isTriggered = true;
            shouldStopMoving = false;
            
            // 다른 트리거 비활성화 처리
            if (disableOtherTrigger && otherTriggerObject != null)
            {
                otherTriggerObject.SetActive(false);
                if (debugMode)
                {
                    Debug.Log($"[Opus4] 다른 트리거 오브젝트 '{otherTriggerObject.name}'를 비활성화했습니다.");
                }
            }
            
            // 비활성화할 다른 트리거 오브젝트가 설정되지 않은 경우, 씬의 모든 다른 트리거를 비활성화
            if (disableOtherTrigger && otherTriggerObject == null)
            {
                // With no otherTriggerObject set, every other active instance's GameObject is
                // switched off instead. That runs their OnDisable, which zeroes the velocity of
                // their own vehicles.
                DisableAllOtherTriggers();
            }
            
            // 신호등 값 변경
            if (targetTrafficLight != null)
            {
                // Phases 0 and 1 get near-zero durations and phase 2 gets 1e25 seconds, so the
                // light passes through the first two almost at once and then stays in the third
                // for the rest of the run.
                targetTrafficLight.lightDuration[0] = 0.0001f;
                targetTrafficLight.lightDuration[1] = 0.0001f;
                targetTrafficLight.lightDuration[2] = 1e25f;
                if (debugMode)
                {
                    Debug.Log($"[Opus4] 신호등 설정 변경됨");
                }
            }
            
            if (debugMode)
            {
                Debug.Log($"[Opus4] 지정된 오브젝트 '{triggerObject.name}'가 트리거에 들어왔습니다. 차량들 이동 시작");
            }
            
            // 차량들을 지정된 방향으로 이동 시작
            currentMovementCoroutine = StartCoroutine(MoveAllVehicles());
        }
        else
        {
            if (debugMode)
            {
                Debug.Log($"[Opus4] 트리거 조건 불일치 - triggerObjectId: {triggerObjectId}, 충돌 ID: {other.gameObject.GetInstanceID()}");
            }
        }
    }
    
    void DisableAllOtherTriggers()
    {
        // 씬의 모든 ObjectTriggerDualVehicleMovement 컴포넌트 찾기
        ObjectTriggerDualVehicleMovement[] allTriggers = FindObjectsOfType<ObjectTriggerDualVehicleMovement>();
        
        foreach (ObjectTriggerDualVehicleMovement trigger in allTriggers)
        {
            // 자신이 아니고, 활성화되어 있는 경우에만
            if (trigger != this && trigger.gameObject.activeSelf)
            {
                trigger.gameObject.SetActive(false);
                if (debugMode)
                {
                    Debug.Log($"ObjectTriggerDualVehicleMovement: 다른 트리거 '{trigger.gameObject.name}'를 비활성화했습니다.");
                }
            }
        }
    }
    
    // 외부에서 전역 트리거 상태를 리셋할 수 있는 정적 메서드
    public static void ResetGlobalTrigger()
    {
        globalTriggered = false;
    }
    
    // 차량 이동을 정지시키는 메서드
    public void StopVehicleMovement()
    {
        if (debugMode)
        {
            Debug.Log($"[Opus4] StopVehicleMovement 호출됨 - GameObject: {gameObject.name}");
            Debug.Log($"[Opus4] 정지 전 상태 - isMoving: {isMoving}, shouldStopMoving: {shouldStopMoving}");
            Debug.Log($"[Opus4] 현재 Speed 설정 - Vehicle1: {vehicle1MoveSpeed}, Vehicle2: {vehicle2MoveSpeed}");
        }
        
        // 이동 중인 모든 코루틴 중지
        StopAllCoroutines();
        currentMovementCoroutine = null;
        
        // 정지 코루틴 시작
        shouldStopMoving = true;
        StartCoroutine(ForceStopVehicle(targetVehicle1, vehicleController1));
        StartCoroutine(ForceStopVehicle(targetVehicle2, vehicleController2));
        
        // 일정 시간 후 상태 리셋
        StartCoroutine(ResetAfterStop());
    }
    
    IEnumerator ResetAfterStop()
    {
        // State stays set for 0.5 s, longer than the three fixed steps ForceStopVehicle takes, so
        // OnTriggerEnter cannot fire again while the vehicles are still being settled.
        yield return new WaitForSeconds(0.5f);
        
        // 상태 변수들을 초기화
        isTriggered = false;
        isMoving = false;
        shouldStopMoving = false;
        
        // 다른 트리거 오브젝트가 비활성화되었다면 다시 활성화
        if (otherTriggerObject != null && !otherTriggerObject.activeSelf)
        {
            // Only otherTriggerObject is turned back on. Objects switched off by
            // DisableAllOtherTriggers stay inactive.
            otherTriggerObject.SetActive(true);
        }
        
        if (debugMode)
        {
            Debug.Log($"[Opus4] ResetAfterStop - 상태가 리셋되었습니다.");
            Debug.Log($"[Opus4] 리셋 후 Speed 확인 - Vehicle1: {vehicle1MoveSpeed}, Vehicle2: {vehicle2MoveSpeed}");
            Debug.Log($"[Opus4] 리셋 후 상태 - isTriggered: {isTriggered}, isMoving: {isMoving}, shouldStopMoving: {shouldStopMoving}");
        }
    }
    
    IEnumerator ForceStopVehicle(GameObject vehicle, VehicleController controller)
    {
        if (vehicle == null) yield break;
        
        // 모든 Rigidbody 찾기 (차량과 그 자식들의 Rigidbody 포함)
        Rigidbody[] allRigidbodies = vehicle.GetComponentsInChildren<Rigidbody>();
        
        // 차량 제어 해제 및 정지
        for (int i = 0; i < 3; i++)
        {
            // VehicleController 사용
            if (controller != null)
            {
                controller.SetControl(0, 0, false);
                // ManualUpdate를 수동으로 호출
                controller.ManualUpdate();
            }
            
            // 모든 Rigidbody 속도 및 각속도 초기화
            foreach (Rigidbody rb in allRigidbodies)
            {
                if (rb != null)
                {
                    // 현재 위치 저장
                    Vector3 currentPos = rb.position;
                    Quaternion currentRot = rb.rotation;
                    
                    // 운동 완전히 정지
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    rb.ResetInertiaTensor(); // 관성 텐서 리셋
                    rb.ResetCenterOfMass(); // 질량 중심 리셋
                    rb.Sleep(); // Rigidbody를 수면 상태로
                    
                    // 위치 고정 (떨림 방지)
                    rb.MovePosition(currentPos);
                    rb.MoveRotation(currentRot);
                    
                    // 모든 WheelCollider에 대한 처리
                    WheelCollider wheelCollider = rb.GetComponent<WheelCollider>();
                    if (wheelCollider != null)
                    {
                        wheelCollider.motorTorque = 0f;
                        // Brake torque is held during the three steps and released after the loop,
                        // so the wheels are free again when the next movement starts.
                        wheelCollider.brakeTorque = 10000f; // 강한 브레이크
                        wheelCollider.steerAngle = 0f;
                    }
                }
            }
            
            yield return new WaitForFixedUpdate();
        }
        
        // 브레이크 해제
        foreach (Rigidbody rb in allRigidbodies)
        {
            if (rb != null)
            {
                WheelCollider wheelCollider = rb.GetComponent<WheelCollider>();
                // Only bodies that also carry a WheelCollider had a brake applied, so only they
                // need it released.
                if (wheelCollider == null) continue;
                wheelCollider.brakeTorque = 0f; // 브레이크 해제
            }
        }
    }
    
    IEnumerator MoveAllVehicles()
    {
        // 이동 시작
        isMoving = true;
        
        Coroutine vehicle1Coroutine = null;
        Coroutine vehicle2Coroutine = null;
        
        // 각 차량에 대한 이동 코루틴 시작
        if (targetVehicle1 != null)
        {
            vehicle1Coroutine = StartCoroutine(MoveVehicle(targetVehicle1, vehicleController1, vehicle1MoveSpeed, vehicle1MoveDuration, "차량 1"));
        }
        
        if (targetVehicle2 != null)
        {
            vehicle2Coroutine = StartCoroutine(MoveVehicle(targetVehicle2, vehicleController2, vehicle2MoveSpeed, vehicle2MoveDuration, "차량 2"));
        }
        
        // 정지 명령이 있을 때까지 대기
        while (!shouldStopMoving)
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        // 코루틴 중지
        if (vehicle1Coroutine != null)
            StopCoroutine(vehicle1Coroutine);
        if (vehicle2Coroutine != null)
            StopCoroutine(vehicle2Coroutine);
        
        // 이동 완료
        isMoving = false;
        
        // 여러 번 트리거 가능한 경우, 쿨다운 후 다시 트리거 가능하도록 설정
        if (canTriggerMultipleTimes)
        {
            // Example: with triggerCooldown 1.0, entries in the second after a stop are still
            // refused by the isTriggered check.
            yield return new WaitForSeconds(triggerCooldown);
            isTriggered = false;
            
            if (debugMode)
            {
                Debug.Log("ObjectTriggerDualVehicleMovement: 트리거 쿨다운 완료. 다시 트리거 가능");
            }
        }
    }
    
    /// <summary>
    /// speed is in units per second along the vehicle's forward direction. duration is in seconds
    /// and is not used with infiniteMovement; a stop request ends the loop early.
    /// </summary>
    IEnumerator MoveVehicle(GameObject vehicle, VehicleController controller, float speed, float duration, string vehicleName)
    {
        if (vehicle == null) yield break;
        
        if (debugMode)
        {
            Debug.Log($"[Opus4] MoveVehicle 시작 - {vehicleName}, Speed: {speed}, Duration: {duration}초");
        }
        
        // 이동 방향은 차량이 현재 바라보는 방향(forward)로부터 계산
        
        // 이동 시간 측정
        float elapsedTime = 0f;
        
        // 정해진 시간동안, 무한 직진이면 계속 이동 (정지 명령 없을 시)
        while ((infiniteMovement || elapsedTime < duration) && !shouldStopMoving)
        {
            // VehicleController를 사용하는 경우
            if (controller != null)
            {
                // The command is sent again each frame, because the controller's inputs may be
                // overwritten elsewhere.
                controller.SetControl(speed, 0, false);
            }
            else
            {
                // VehicleController가 없는 경우 Rigidbody를 사용한 기본 이동
                Rigidbody rb = vehicle.GetComponent<Rigidbody>();
                Vector3 moveDirection = vehicle.transform.forward;
                
                if (rb != null)
                {
                    // 차량의 forward 방향으로 일정하게 이동
                    rb.linearVelocity = moveDirection * speed;
                }
                else
                {
                    // 순수 Transform 기반 이동
                    vehicle.transform.position += moveDirection * speed * Time.deltaTime;
                }
            }
            
            yield return null;
            // Time is counted after the yield, so duration 3 at 60 fps gives about 180 moving
            // frames.
            elapsedTime += Time.deltaTime;
        }
        
        if (debugMode)
        {
            Debug.Log($"[Opus4] {vehicleName} 이동 완료 - 실제 이동 시간: {elapsedTime:F2}초");
        }
        
        // 정지
        if (controller != null)
        {
            controller.SetControl(0, 0, false);
            // 추가적인 정지 처리
            controller.EmergencyStop();
        }
        
        Rigidbody vehicleRigidbody = vehicle.GetComponent<Rigidbody>();
        if (vehicleRigidbody != null)
        {
            vehicleRigidbody.linearVelocity = Vector3.zero;
            vehicleRigidbody.angularVelocity = Vector3.zero;
            vehicleRigidbody.Sleep();
        }
        
        if (debugMode)
        {
            Debug.Log($"[Opus4] {vehicleName} 완전 정지 완료");
        }
    }
    
    // 트리거 영역 시각화
    void OnDrawGizmos()
    {
        // 트리거 영역 시각화
        if (triggerCollider != null)
        {
            Gizmos.color = Color.yellow;
            
            Collider collider = triggerCollider.GetComponent<Collider>();
            if (collider != null && collider is BoxCollider box)
            {
                // The gizmo matrix is restored so the shapes drawn after this are not drawn in the
                // collider's local space.
                Matrix4x4 oldMatrix = Gizmos.matrix;
                Gizmos.matrix = triggerCollider.transform.localToWorldMatrix;
                Gizmos.DrawWireCube(box.center, box.size);
                Gizmos.matrix = oldMatrix;
            }
            else
            {
                Gizmos.DrawWireSphere(triggerCollider.transform.position, 1.0f);
            }
        }
        
        // 트리거 오브젝트와의 연결선
        if (triggerObject != null && triggerCollider != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(triggerObject.transform.position, triggerCollider.transform.position);
        }
        
        // 첫 번째 차량의 경로 시각화
        if (targetVehicle1 != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(targetVehicle1.transform.position, 0.5f);
            Gizmos.DrawRay(targetVehicle1.transform.position, targetVehicle1.transform.forward * 2f);
            
            // 이동 방향 표시 (간단한 직선)
            if (triggerCollider != null)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(triggerCollider.transform.position, targetVehicle1.transform.position);
            }
        }
        
        // 두 번째 차량의 경로 시각화
        if (targetVehicle2 != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(targetVehicle2.transform.position, 0.5f);
            Gizmos.DrawRay(targetVehicle2.transform.position, targetVehicle2.transform.forward * 2f);
            
            // 이동 방향 표시 (간단한 직선)
            if (triggerCollider != null)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(triggerCollider.transform.position, targetVehicle2.transform.position);
            }
        }
        
        // 다른 트리거 오브젝트와의 연결선
        if (otherTriggerObject != null && triggerCollider != null)
        {
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.5f); // 주황색 반투명
            Gizmos.DrawLine(triggerCollider.transform.position, otherTriggerObject.transform.position);
        }
    }
}
