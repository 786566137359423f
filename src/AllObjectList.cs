using UnityEngine;
using System.Collections.Generic;

public class AllObjectList : MonoBehaviour
{
    [Header("초기화 대상")]
    [SerializeField] private List<GameObject> allObjects = new List<GameObject>(); // 리셋 시 처음 위치로 되돌릴 오브젝트 목록
    
    public List<GameObject> GetAllObjects()
    {
        return allObjects;
    }
}
