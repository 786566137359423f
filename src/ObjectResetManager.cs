/*
 * Records the world position and rotation of every object listed by the AllObjectList on the
 * "Initialized" object during Awake, and returns the scene to that state when the reset key is
 * pressed or ResetAllObjects is called. A reset first halts every
 * ObjectTriggerDualVehicleMovement, including inactive ones, and clears their shared global state.
 * It then teleports each recorded object, holds two named AI vehicles in place, clears the
 * triggers' private flags through reflection and reactivates the triggers. Last, it reinitializes
 * a traffic light, a timer, the player car and a violation detector, each found by object name.
 * The AI Rigidbodies get high damping for 0.1 seconds, and originalDampings keeps their real
 * values until the restoring coroutine runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectResetManager : MonoBehaviour
{
    /// <summary>
    /// Checked every frame in Update and can be changed in the Inspector.
    /// </summary>
    [SerializeField]
    private KeyCode resetKey = KeyCode.R;
    
    /// <summary>
    /// Filled once in Awake and never added to afterwards. A key whose object was destroyed later
    /// compares equal to null under Unity's overloaded operator and is skipped during reset.
    /// </summary>
    private Dictionary<GameObject, TransformData> initialTransforms = new Dictionary<GameObject, TransformData>();
    
    // 복원 대기 중인 Rigidbody의 원래 저항
    private Dictionary<Rigidbody, (float linear, float angular)> originalDampings = new Dictionary<Rigidbody, (float linear, float angular)>();
    
    // Transform 데이터를 저장하는 구조체
    private struct TransformData
    {
        public Vector3 position;
        public Quaternion rotation;
        
        /// <summary>
        /// Copies world-space values, so a reset puts the object back in world coordinates whatever
        /// its parent is at that time.
        /// </summary>
        public TransformData(Transform transform)
        {
            position = transform.position;
            rotation = transform.rotation;
        }
    }
    
    /// <summary>
    /// An object named "Initialized" with an AllObjectList must exist when this runs, otherwise the
    /// chained call throws. An object listed twice overwrites its own entry, so the logged count is
    /// the number of distinct objects.
    /// </summary>
    private void Awake()
    {
        // 모든 오브젝트의 초기 Transform 저장
        foreach (GameObject obj in GameObject.Find("Initialized").GetComponent<AllObjectList>().GetAllObjects())
        {
            initialTransforms[obj] = new TransformData(obj.transform);
        }
        Debug.Log($"저장된 오브젝트 수: {initialTransforms.Count}");
    }
    
    private void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding the key resets once.
        if (Input.GetKeyDown(resetKey))
        {
            ResetAllObjects();
        }
    }
    
    /// <summary>
    /// The order matters: triggers are stopped before objects are teleported, so that no running
    /// coroutine moves a vehicle again after it has been placed.
    /// </summary>
    public void ResetAllObjects()
    {
        int resetCount = 0;
        
        // 1. 모든 트리거 중지
        ObjectTriggerDualVehicleMovement[] triggers = FindObjectsOfType<ObjectTriggerDualVehicleMovement>(true); // 비활성화된 오브젝트도 포함
        Debug.Log($"발견된 트리거 수: {triggers.Length}");
        
        // The array comes from a search that includes inactive objects. It is reused for the
        // reflection reset and the reactivation below, so inactive triggers get reactivated too.
        foreach (var trigger in triggers)
        {
            if (trigger != null)
            {
                trigger.StopAllCoroutines();
                trigger.StopVehicleMovement();
                Debug.Log($"트리거 {trigger.gameObject.name} 코루틴 중지");
            }
        }
        
        // 2. 전역 트리거 상태 리셋
        ObjectTriggerDualVehicleMovement.ResetGlobalTrigger();
        Debug.Log("전역 트리거 상태 리셋 완료");
        
        // 3. 모든 오브젝트 위치 초기화
        foreach (var kvp in initialTransforms)
        {
            GameObject obj = kvp.Key;
            TransformData transformData = kvp.Value;
            
            if (obj != null)
            {
                VehicleController controller = obj.GetComponent<VehicleController>();
                if (controller != null)
                {
                    // Zero inputs are applied and run through one update before the emergency
                    // stop. ProcessAIVehicle repeats the same three calls for the AI cars.
                    controller.SetControl(0f, 0f, false);
                    controller.ManualUpdate();
                    controller.EmergencyStop();
                }
                
                // Rigidbody가 있는 경우
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // 원래 Rigidbody 상태 저장
                    bool wasUseGravity = rb.useGravity;
                    bool wasKinematic = rb.isKinematic;
                    RigidbodyConstraints originalConstraints = rb.constraints;
                    
                    // Rigidbody 일시적으로 비활성화
                    rb.isKinematic = true;
                    rb.useGravity = false;
                    // Constraints are cleared so that frozen axes cannot block the new rotation or
                    // position. The saved value is restored a few lines below.
                    rb.constraints = RigidbodyConstraints.None;
                    
                    // Transform과 물리 상태 초기화
                    obj.transform.position = transformData.position;
                    obj.transform.rotation = transformData.rotation;
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    
                    // Rigidbody 설정 복원
                    rb.constraints = originalConstraints;
                    rb.useGravity = wasUseGravity;
                    rb.isKinematic = wasKinematic;
                }
                else
                {
                    // Rigidbody가 없는 경우 Transform만 초기화
                    obj.transform.position = transformData.position;
                    obj.transform.rotation = transformData.rotation;
                }
                
                // Counts every live object, with or without a Rigidbody, for the final log.
                resetCount++;
            }
        }
        
        // 4. AI 차량 특별 처리 (제자리에서 초기화만)
        ProcessAIVehicle("Samurai_Black_B");
        // Each name is looked up with GameObject.Find, so if no such object is found, that call
        // does nothing.
        ProcessAIVehicle("Samurai_Green_A");
        
        // Duration 값 점검
        foreach (var trigger in triggers)
        {
            // GetField with NonPublic | Instance finds private instance fields by name on the
            // trigger's runtime type. A name that doesn't exist returns null and is skipped. The
            // casts below assume float for the durations and bool for the flags.
            if (trigger != null)
            {
                // Duration 관련 변수들을 리플렉션으로 확인
                System.Type triggerType = trigger.GetType();
                
                // 공개되지 않은 필드 확인
                var vehicle1Duration = triggerType.GetField("vehicle1MoveDuration", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (vehicle1Duration != null)
                {
                    float duration = (float)vehicle1Duration.GetValue(trigger);
                    Debug.Log($"[Duration Check] {trigger.gameObject.name} - Vehicle1 Duration: {duration}초");
                }
                
                var vehicle2Duration = triggerType.GetField("vehicle2MoveDuration", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (vehicle2Duration != null)
                {
                    float duration = (float)vehicle2Duration.GetValue(trigger);
                    Debug.Log($"[Duration Check] {trigger.gameObject.name} - Vehicle2 Duration: {duration}초");
                }
                
                // isMoving 상태도 확인
                var isMovingField = triggerType.GetField("isMoving", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (isMovingField != null)
                {
                    bool isMoving = (bool)isMovingField.GetValue(trigger);
                    Debug.Log($"[Duration Check] {trigger.gameObject.name} - isMoving: {isMoving}");
                    
                    if (isMoving)
                    {
                        // isMoving is written only when it is true. shouldStopMoving and
                        // isTriggered below are always set to false.
                        isMovingField.SetValue(trigger, false);
                        Debug.Log($"[Duration Check] {trigger.gameObject.name} - isMoving을 false로 강제 설정");
                    }
                }
                
                // shouldStopMoving도 확인
                var shouldStopField = triggerType.GetField("shouldStopMoving", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (shouldStopField != null)
                {
                    bool shouldStop = (bool)shouldStopField.GetValue(trigger);
                    Debug.Log($"[Duration Check] {trigger.gameObject.name} - shouldStopMoving: {shouldStop}");
                    shouldStopField.SetValue(trigger, false);
                }
                
                // isTriggered도 리셋
                var isTriggeredField = triggerType.GetField("isTriggered", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (isTriggeredField != null)
                {
                    isTriggeredField.SetValue(trigger, false);
                    Debug.Log($"[Duration Check] {trigger.gameObject.name} - isTriggered를 false로 리셋");
                }
            }
            
            // 5. 트리거 재초기화 및 재활성화
            if (trigger != null)
            {
                // Reactivation runs for every trigger in the array, including ones that were
                // inactive before the reset.
                if (trigger.gameObject != null)
                {
                    // 트리거 오브젝트 재활성화
                    if (!trigger.gameObject.activeSelf)
                    {
                        // This activates only the trigger's own object. An inactive parent would
                        // still keep it inactive in the hierarchy.
                        trigger.gameObject.SetActive(true);
                        Debug.Log($"트리거 {trigger.gameObject.name} 재활성화");
                    }
                    
                    // 컴포넌트도 재활성화
                    trigger.enabled = false;
                    // Turning the component off and on on an active object makes Unity call
                    // OnDisable and then OnEnable before InitializeComponent runs.
                    trigger.enabled = true;
                    
                    // 트리거 초기화
                    trigger.InitializeComponent();
                }
            }
        }
        
        // 6. 신호등 초기화
        InitializeTrafficLight();
        
        // 7. 타이머 초기화
        InitializeTimer();
        
        // 8. 플레이어 차량 상태 초기화
        InitializePlayerVehicle();
        
        Debug.Log($"총 {resetCount}개 오브젝트 위치 초기화 완료");
    }
    
    /// <summary>
    /// Resets every Rigidbody on the named object and its children, then its controller and
    /// trigger.
    /// </summary>
    private void ProcessAIVehicle(string vehicleName)
    {
        GameObject vehicleObj = GameObject.Find(vehicleName);
        if (vehicleObj != null)
        {
            // AI 차량의 물리적 움직임 완전 정지 및 속도 초기화
            Rigidbody[] rbs = vehicleObj.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rb in rbs)
            {
                // 속도 즉시 초기화
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                
                // 임시로 매우 높은 저항 설정하여 즉시 정지 (복원 전에 다시 리셋되면 먼저 저장한 원래 저항을 쓴다)
                if (!originalDampings.ContainsKey(rb))
                    originalDampings[rb] = (rb.linearDamping, rb.angularDamping);
                // Example: a body with linear damping 0.05 is reset, so 0.05 is stored and damping
                // becomes 10. A second reset 50 ms later finds the key and reads 0.05, not 10, so
                // both coroutines restore 0.05.
                float originalLinearDamping = originalDampings[rb].linear;
                float originalAngularDamping = originalDampings[rb].angular;
                
                rb.linearDamping = 10f;
                rb.angularDamping = 10f;
                
                // 물리 상태 리셋
                rb.ResetInertiaTensor();
                rb.ResetCenterOfMass();
                
                // 정지 상태 유지
                rb.Sleep();
                
                // 잠시 후 원래 저항으로 복원
                StartCoroutine(RestoreDamping(rb, originalLinearDamping, originalAngularDamping));
            }
            
            // VehicleController 초기화
            VehicleController vehicleController = vehicleObj.GetComponent<VehicleController>();
            if (vehicleController != null)
            {
                vehicleController.SetControl(0f, 0f, false);
                vehicleController.ManualUpdate();
                vehicleController.EmergencyStop();
            }
            
            // AI 차량 트리거 재초기화
            ObjectTriggerDualVehicleMovement trigger = vehicleObj.GetComponent<ObjectTriggerDualVehicleMovement>();
            if (trigger != null)
            {
                Debug.Log($"AI 차량 {trigger.name} 초기화");
                trigger.StopAllCoroutines();
                trigger.StopVehicleMovement();
                
                // 오브젝트가 비활성화되어 있다면 재활성화
                if (!vehicleObj.activeSelf)
                {
                    // The trigger is reinitialized only when the vehicle object had to be
                    // activated here.
                    vehicleObj.SetActive(true);
                    // 트리거도 재초기화
                    trigger.InitializeComponent();
                    Debug.Log($"AI 차량 트리거 {vehicleObj.name} 재활성화");
                }
            }
        }
    }
    
    private void InitializeTrafficLight()
    {
        // The traffic light, the timer and the violation detector are all found by hard-coded
        // object names. A missing object or component is skipped silently.
        GameObject trafficLightObj = GameObject.Find("PREFAB_trafficLight-2B_1");
        if (trafficLightObj != null)
        {
            TrafficLight trafficLight = trafficLightObj.GetComponent<TrafficLight>();
            if (trafficLight != null)
            {
                Debug.Log($"신호등 {trafficLight.name} 초기화");
                trafficLight.initLights();
            }
        }
    }
    
    private void InitializeTimer()
    {
        GameObject timerObj = GameObject.Find("start");
        if (timerObj != null)
        {
            SingleColliderTimer timer = timerObj.GetComponent<SingleColliderTimer>();
            if (timer != null)
            {
                Debug.Log($"타이머 {timer.name} 초기화");
                timer.initTimer();
            }
        }
    }
    
    private void InitializePlayerVehicle()
    {
        GameObject playerCar = GameObject.Find("Car");
        if (playerCar != null)
        {
            // Unlike the other lookups, this one has no null check, so "Car" must carry a
            // VehicleController.
            VehicleController playerController = playerCar.GetComponent<VehicleController>();
            playerController.vehicleMove = true;
            // CollisionDetector 초기화
            CollisionDetector collisionDetector = playerCar.GetComponentInChildren<CollisionDetector>();
            if (collisionDetector != null)
            {
                Debug.Log($"차량 {collisionDetector.name} 초기화");
                collisionDetector.ResetStatistics();
            }
        }

        GameObject SignCheck = GameObject.Find("TrafficSignCheck");
        if(SignCheck != null)
        {
            TrafficViolationDetector trafficViolation = SignCheck.GetComponent<TrafficViolationDetector>();
            if (trafficViolation != null)
            {
                Debug.Log($"신호위반 {trafficViolation.name} 초기화");
                trafficViolation.ResetViolationCounters();
            }
        }
    }
    
    // 잠시 후 댐핑 값을 복원하는 코루틴
    private System.Collections.IEnumerator RestoreDamping(Rigidbody rb, float originalLinearDamping, float originalAngularDamping)
    {
        // WaitForSeconds uses scaled time, so the high damping lasts 0.1 seconds of game time.
        yield return new WaitForSeconds(0.1f); // 0.1초 동안 정지 상태 유지
        // The entry is removed before the values are restored, so the next reset records fresh
        // values again.
        originalDampings.Remove(rb);
        
        // The null check covers a body destroyed while the coroutine was waiting.
        if (rb != null)
        {
            rb.linearDamping = originalLinearDamping;
            rb.angularDamping = originalAngularDamping;
        }
    }
}
