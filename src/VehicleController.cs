using UnityEngine;

public class VehicleController : MonoBehaviour
{
    [Header("차량 상태")]
    public bool vehicleMove = true;                               // 차량 이동 가능 여부
    
    // 저장된 입력값 (ManualUpdate에서 적용)
    private float throttle;                                       // 전진 속도 (초당 유닛)
    private float steer;                                          // 조향 (초당 회전 각도)
    private bool brake;                                           // 브레이크 여부
    
    private Rigidbody rb;
    
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }
    
    // 입력값만 저장
    public void SetControl(float throttle, float steer, bool brake)
    {
        this.throttle = throttle;
        this.steer = steer;
        this.brake = brake;
    }
    
    void FixedUpdate()
    {
        ManualUpdate();
    }
    
    // 저장된 입력값을 Rigidbody에 적용
    public void ManualUpdate()
    {
        if (rb == null) return;
        
        if (brake)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            return;
        }
        
        // 이동 불가 상태이거나 가속 입력이 없으면 관성으로 진행
        if (!vehicleMove || throttle == 0f) return;
        
        rb.MoveRotation(rb.rotation * Quaternion.AngleAxis(steer * Time.deltaTime, Vector3.up));
        rb.linearVelocity = transform.forward * throttle;
    }
    
    public void EmergencyStop()
    {
        SetControl(0f, 0f, false);
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        Debug.Log($"차량 {name} 긴급 정지");
    }
}
