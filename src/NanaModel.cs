using UnityEngine;
using Melvezo;

/// <summary>
/// 나나 모델
/// </summary>
public class NanaModel : MonoBehaviour
{
	/// <summary>
	/// 얼굴 타입
	/// </summary>
	public enum FaceType
	{
		Default,     // 기본
		Smile,       // 웃는표정
	}
	
	/// <summary>
	/// 모델 이름
	/// </summary>
	const string ModelName = "Model";
	
	/// <summary>
	/// 모델 게임오브젝트
	/// </summary>
	public GameObject modelObject { get; private set; }
	
	/// <summary>
	/// 머리카락 매터리얼
	/// </summary>
	public Material hairMaterial =null;
	
	/// <summary>
	/// 얼굴 매터리얼
	/// </summary>
	public Material faceMaterial =null;
	
	/// <summary>
	/// 보따리  매터리얼
	/// </summary>
	public Material bagMaterial =null;
	
	/// <summary>
	/// 모델 프리팹
	/// </summary>
	public GameObject modelPrefab =null;
		
	/// <summary>
	/// 머리카락 텍스쳐 (튜닝완료 버전)
	/// </summary>
	public Texture hairTexture =null;
	
	/// <summary>
	/// 얼굴 텍스쳐 (튜닝완료 버전)
	/// </summary>
	public Texture faceTexture =null;
	
	/// <summary>
	/// 보따리 텍스쳐 (튜닝완료 버전)
	/// </summary>
	public Texture bagTexture =null;
	
	/// <summary>
	/// 헤어 매터리얼
	/// </summary>
	Material hairMaterialInstance;
	
	/// <summary>
	/// 페이스 매터리얼
	/// </summary>
	Material faceMaterialInstance;
	
	/// <summary>
	/// 아이 매터리얼
	/// </summary>
	Material eyeMaterialInstance;
	
	/// <summary>
	/// 마우스 매터리얼
	/// </summary>
	Material mouthMaterialInstance;
	
	/// <summary>
	/// 가방 매터리얼
	/// </summary>
	Material bagMaterialInstance;
	
	/// <summary>
	/// 가슴 트랜스폼
	/// </summary>
	Transform breastTransform =null;
	
	/// <summary>
	/// 가슴 기본 로테이션
	/// </summary>
	Quaternion breastBaseRotation;
	
	/// <summary>
	/// 가슴 회전 보간 비율
	/// </summary>
	public float breastFollowRate =0.2f;
	
	/// <summary>
	/// 눈 타입
	/// </summary>
	FaceType eyeType =FaceType.Default;
	
	/// <summary>
	/// 마우스 타입
	/// </summary>
	FaceType mouthType =FaceType.Default;
	
	/// <summary>
	/// 어웨이크
	/// </summary>
	void Awake()
	{
		// A leftover child named "Model" (for example one saved with the scene) is removed first,
		// so UpdateResources never leaves two models under this object.
		if(transform.Find(ModelName)!= null)
		{
			Debug.LogWarning(string.Format("NanaModel.Awake() : '{0}' has a child model.", name));
			DestroyImmediate(transform.Find(ModelName).gameObject);
		}

				UpdateResources();
	}
	
	/// <summary>
	/// 레이트 업데이트
	/// </summary>
	void LateUpdate()
	{
		if(breastTransform !=null)
		{
			// Runs in LateUpdate, after animation has posed the bone, and pulls it back toward its
			// rest rotation. Slerp clamps the rate to 0..1: 0 pins the rest pose, 1 keeps the full
			// animation, and 0.2 keeps a fifth of it.
			breastTransform.localRotation =Quaternion.Slerp(breastBaseRotation, breastTransform.localRotation, breastFollowRate);
		}
	}
	
	/// <summary>
	/// 리소스 업데이트
	/// </summary>
	public void UpdateResources()
	{
		// 기존에 생성된 모델 삭제
		if(modelObject != null)
		{
			// The old model is destroyed immediately so that the new one is the only child named
			// "Model".
			DestroyImmediate(modelObject);
			modelObject =null;
		}
		
		// 프리팹 유효성 체크
		if(modelPrefab == null)
			return;
		
		// 모델 생성
		modelObject = Instantiate(modelPrefab) as GameObject;
		modelObject.name =ModelName;
		// Reparenting keeps the world pose, so local position and rotation are reset afterwards to
		// place the model at this object's origin.
		modelObject.transform.parent =transform;
		modelObject.transform.localPosition =Vector3.zero;
		modelObject.transform.localRotation =Quaternion.identity;
		
		breastTransform = modelObject.FindChildComponent<Transform>("_0Base#Breast", false);
		if(breastTransform !=null)
		{
			// The rest rotation is read before any animation plays. LateUpdate blends toward it
			// for as long as this model lives.
			breastBaseRotation = breastTransform.localRotation;
		}
		
		// 레이어 변경~
		SetLayerRecursively(modelObject.transform,LayerMask.NameToLayer("Nana"));
		
		// 애니메이션 폴백 삭제~
		DestroyImmediate(modelObject.GetComponent<Animation>());
		// The replacement Animation starts empty and never plays on its own; clips must be added
		// and played by the caller.
		Animation animation = modelObject.AddComponent<Animation>();
		animation.playAutomatically =false;
		
		// 매터리얼 생성
		hairMaterialInstance = CreateMaterial(hairMaterial, hairTexture);
		faceMaterialInstance = CreateMaterial(faceMaterial, faceTexture);
		// Eye and mouth each get their own copy of the face material so their UV offsets can
		// change independently.
		eyeMaterialInstance = CreateMaterial(faceMaterial, faceTexture);
		mouthMaterialInstance = CreateMaterial(faceMaterial, faceTexture);
		bagMaterialInstance = CreateMaterial(bagMaterial, bagTexture);

		UpdateMaterial(modelObject.transform);
	}

	/// <summary>
	/// Connects the resources.
	/// </summary>
	public void ConnectResources()
	{

	}
		
	/// <summary>
	/// 표정 설정
	/// </summary>
	public void SetFace(FaceType type)
	{
		SetEye(type);
		SetMouth(type);
	}
	
	/// <summary>
	/// Eye설정
	/// </summary>
	public void SetEye(FaceType type)
	{
		if(type == eyeType)
			return;

		if(eyeMaterialInstance == null)
			return;

		eyeType = type;
		// Smile shifts the eye UV by -0.25; Default restores 0.
		eyeMaterialInstance.SetFloat("_FaceUVOffset", eyeType == FaceType.Default ? 0f : -0.25f);
	}
	
	/// <summary>
	/// Mouth설정
	/// </summary>
	public void SetMouth(FaceType type)
	{
		if(type == mouthType)
			return;
		
		if(mouthMaterialInstance== null)
			return;
		
		mouthType = type;
		// The mouth uses a smaller step than the eye: -0.125 for Smile.
		mouthMaterialInstance.SetFloat("_FaceUVOffset", mouthType == FaceType.Default ? 0f : -0.125f);
	}
	
	/// <summary>
	/// 매터리얼 생성
	/// </summary>
	static Material CreateMaterial(Material src, Texture tex)
	{
		// A null source yields null, and renderer slots assigned from it end up empty.
		Material material = (src != null) ? Instantiate(src) as Material : null;
		if(material == null)
			return null;
		
		material.mainTexture = tex;
		return material;
	}
	
	/// <summary>
	/// 매터리얼 업데이트
	/// </summary>
	void UpdateMaterial(Transform trans)
	{
		if(trans.renderer != null)
		{
			// Only the first two material slots are kept. Any extra slots are dropped after this
			// warning.
			if(2 < trans.renderer.sharedMaterials.Length)
			{
				// 재질이 너무 많음~
				Debug.LogWarning(string.Format("NanaModel.UpdateMaterial() : {0} of {1} has too many materials.", trans.name, modelPrefab.name));
			}
			
			
			// 이름 소문자
			string nameLower = trans.name.ToLower();
			
			// 매터리얼 배열
			Material[] materialArray = new Material[Mathf.Min(trans.renderer.sharedMaterials.Length,2)];
			for(int i = 0 ; i < materialArray.Length ; ++i)
			{
				// Branch order matters. "eye" wins over "face", so a name like "faceEye" gets the
				// eye material.
				if(nameLower.Contains("eye"))	// 눈
				{
					materialArray[i] = eyeMaterialInstance;
				}
				else if(nameLower.Contains("mouth"))	// 입
				{
					materialArray[i] = mouthMaterialInstance;
				}
				else if(nameLower.Contains("face") || nameLower.Contains("hair") || nameLower.Contains("mouth"))	// 얼굴
				{
					// Face meshes use slot 0 for the face material and slot 1 for hair.
					if(i == 0)
					{
						materialArray[i] = faceMaterialInstance;
					}
					else
					{
						materialArray[i] = hairMaterialInstance;
					}
				}
				else if(nameLower.Contains("bag"))	// 보따리
				{
					materialArray[i] = bagMaterialInstance;
				}
				else	// 둘다 아님
				{
					// Any name matching no keyword falls back to the hair material.
					materialArray[i] = hairMaterialInstance;
				}
			}
			
			trans.renderer.sharedMaterials = materialArray;
		}
		
		for(int i = 0 ; i < trans.childCount ; ++i)
		{
			UpdateMaterial(trans.GetChild(i));
		}
	}
	
	/// <summary>
	/// 자식 레이어 업데이트
	/// </summary>
	static void SetLayerRecursively(Transform trans, int layer)
	{
		trans.gameObject.layer = layer;
		for(int i = 0 ; i < trans.childCount ; ++i)
		{
			SetLayerRecursively(trans.GetChild(i), layer);
		}
	}
}
