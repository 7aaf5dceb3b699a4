/*
 * Configures one stage node on the map: its position, kind, path tangents, ticket point, and the
 * sprites and labels that show its state. FromMapStageAsset rebuilds a stage from a saved record,
 * adding child prefabs first and then refreshing the sprite and number label. ToMapStageAsset
 * writes the same fields back, so the two methods round-trip. Display methods compare Number with
 * the game info's playable stage count and next stage to pick sprites, label offsets, colours and
 * pinball label visibility. Child objects are found by name prefix through a recursive search that
 * also tests the stage object itself.
 */
using Melvezo;
using WaterToss;
using UnityEngine;

/// <summary>
/// A setup component of the stage on the map.
/// </summary>
public class MapStageSetup : MonoBehaviour
{
	public enum AreaKind {
		Red,
		Blue,
	}

	public enum PathKind {
		DoNotNeedTicket, 
		NeedTicket,
	}

    public enum StageKind {
        Normal,
        Major,
        Pinball,
    }

	/// <summary>
	/// Starts as Red, the enum's first member, until SetStageAreaColor is called.
	/// FindStageSpriteName reads it to choose between two sets of playable sprites.
	/// </summary>
	AreaKind _AreaKind;

    public class TableInfo
    {
        public string dotExcelKey;
        public string cityLabelText;
        public string countryLabelText;
        public string triviaText;
    }

	/// <summary>
	/// Used as one of the two tangents of this stage's spline point when paths are built. It is
	/// saved as offsetExterior, while PathTailRotation is saved as offsetInterior.
	/// </summary>
	public Vector3 PathTipRotation = Vector3.zero;

	public Vector3 PathTailRotation = Vector3.zero;

    public int Number;

    public StageKind Type;

    /// <summary>
    /// When set, FromMapStageAsset adds a TicketPoint child, and ToMapStageAsset expects that child
    /// to exist.
    /// </summary>
    public bool hasTicketPoint;

    /// <summary>
    /// Cache of the first object named with the "Path" prefix, filled lazily by
    /// UpdatePathToNextStage.
    /// </summary>
    private GameObject _pathContainer = null;

    /// <summary>
    /// Children of the pinball label, looked up lazily by UpdatePinballStageLabel.
    /// </summary>
    private GameObject _label_disabled;
    private GameObject _label_enabled;
    private GameObject _label_goldText;


    /// <summary>
    /// Supplies the text for the city and country labels and for PickTrivia. The label texts also
    /// set the background widths in UpdateStageNameLabel.
    /// </summary>
    public TableInfo Info = new TableInfo();

    /// <summary>
    /// 스테이지별 적용아하는 Area값을 리턴한다.
    /// </summary>
    public AreaKind AreaType
	{
		get { return _AreaKind; }
	}

    /// <summary>
    /// Return the time constraint of the stage by hours.
    /// </summary>
    public System.TimeSpan TimeConstraint
    {
        get
        {
            // Adds two hours for each ticket point beyond the first, on top of eight, capped at
            // 24. For example, 3 points give 8 + 4 = 12 hours; 10 points give 26, which is clamped
            // to 24; 0 points give 8 − 2 = 6 hours.
            int extraHours = (WaterToss.Model.Data.GetTicketPointCount(Number) - 1) * 2;
            int hours = System.Math.Min(8 + extraHours, 24);
            return new System.TimeSpan(hours, 0, 0);
        }
    }

    public GameObject PathContainer
    {
        get { return _pathContainer; }
    }

    public Vector3 PathPositionOffset
    {
        get
        {
            // Normal stages get a smaller downward offset than Major and Pinball stages. This
            // offset is added to the stage position to place its spline point.
            if (this.Type == StageKind.Normal && this.Type == StageKind.Normal)
            {
				return new Vector3(0, -0.0105f, 0);
            }

			return new Vector3(0, -0.013f, 0);
        }
    }

    /// <summary>
    /// 지정한 문자열 패턴으로 시작하는 이름을 찾으면 해당 게임 오브젝트를 리턴하라. (깊이 있는 계층 오브젝트를 찾기 위한 처리임.)
    /// </summary>
    /// <param name="obj">조사 대상, 만약 지정한 오브젝트를 찾지 못하면 널을 리턴함.</param>
    /// <param name="name">찾으려는 게임 오브젝트 문자열 패턴.</param>
    /// <returns>지정된 패턴으로 시작하는 포인트의 게임 오브젝트를 리턴.</returns>
    private GameObject SearchChildByName(GameObject obj, string name)
    {
        // Matches by prefix, so "TicketPoint" also matches "TicketPoint (1)". The object itself is
        // tested before its children, and the first depth-first match wins.
        if (obj.name.StartsWith(name))
        {
            return obj;
        }

        Transform trans = obj.transform;
        for (int i = 0; i < trans.childCount; ++i)
        {
            Transform child = trans.GetChild(i);
            GameObject result = SearchChildByName(child.gameObject, name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// 에디터 모드일때, 스테이지 네임 라벨 프리팹을 자식 오브젝트로 넣어줍니다.
    /// </summary>
    public bool AddMajorStageNameLabel()
    {
        GameObject result;

		// A null result from the repository leaves the stage unchanged and returns false.
		// UpdateStageNameLabel later finds this child by the name set below.
		result = Repository.Instantiate("MajorStageNameLabel_Prefab");
        if (result == null)
        {
            return false;
        }
        result.name = "MajorStageNameLabel";
        result.transform.parent = this.gameObject.transform;

        return true;
    }

    public MapStageAsset.Data ToMapStageAsset()
    {
        MapStageAsset.Data result = new MapStageAsset.Data();

        Transform t = this.transform;

        result.number = Number;

        result.pos = t.localPosition;

        // Tail maps to offsetInterior and tip to offsetExterior. FromMapStageAsset reads them back
        // the same way round.
        result.offsetInterior = PathTailRotation;

        result.offsetExterior = PathTipRotation;

        // The kind is stored as its integer value, and FromMapStageAsset casts it back.
        result.level = (int)Type;

        result.hasTicketPoint = this.hasTicketPoint;

        // 티켓 포인트
        if (this.hasTicketPoint)
        {
            MapStageAsset.TicketPointData data = new MapStageAsset.TicketPointData();
            // Assumes a TicketPoint child exists whenever hasTicketPoint is set.
            GameObject ticketPointObject = this.gameObject.GetChildByName("TicketPoint");
            Transform ticketT = ticketPointObject.transform;
            MapTicketPointSetup ticketSetup = ticketPointObject.GetComponent<MapTicketPointSetup>();

            data.PositionOffset = ticketT.localPosition;
            // OutTangent is stored as AngleTip and InTangent as AngleTail, matching the reverse
            // mapping in FromMapStageAsset.
            data.AngleTip = ticketSetup.OutTangent;
            data.AngleTail = ticketSetup.InTangent;

            result.TicketData = data;
        }

        return result;
    }

    public void FromMapStageAsset(MapStageAsset.Data data)
    {
        this.transform.localPosition = data.pos;
        PathTailRotation = data.offsetInterior;
        PathTipRotation = data.offsetExterior;
        Number = data.number;
        Type = (StageKind)data.level;
        hasTicketPoint = data.hasTicketPoint;

        // Pads the number to three digits, e.g. 7 becomes "Stage007".
        this.gameObject.name = "Stage" + Number.ToString("D3");

        // 1 스테이지는 시작 도움말 프리팹 클론을 찍습니다.
        if (Number == 1)
        {
            AddChildObject("StageStartHelp_Prefab", "StageStartHelp");
        }

        // 보너스 스테이지는 보너스 스테이지 라벨 프리팹 클론을 찍습니다.
        if (Type == StageKind.Pinball)
        {
            AddChildObject("PinballStageLabel_Prefab", "PinballStageLabel");
        }

        // 티켓 포인트를 가진 스테이지.
        if (hasTicketPoint)
        {
            // TicketData is read only in this branch, so records without a ticket point may leave
            // it unset.
            MapStageAsset.TicketPointData ticketData = data.TicketData;

            // In edit mode this reuses an existing TicketPoint child instead of adding another.
            GameObject ticketPoint = AddChildObject("TicketPoint_Prefab", "TicketPoint");
            MapTicketPointSetup ticketPointSetup = ticketPoint.GetComponent<MapTicketPointSetup>();

            ticketPoint.transform.localPosition = ticketData.PositionOffset;
            ticketPointSetup.OutTangent = ticketData.AngleTip;
            ticketPointSetup.InTangent = ticketData.AngleTail;
            ticketPointSetup.UpdateSprite(false);
        }

        // These run last because they read the Type and Number assigned above and the children
        // added before them.
        UpdateStageSprite(false);
        UpdateNumberLabel();
    }

    private GameObject AddChildObject(string prefabName, string objectName)
    {
        // 에디터 모드인지를 판단한다.
        if (Application.isEditor && !Application.isPlaying)
        {
            // Outside play mode an existing child with the name prefix is returned, so loading the
            // same record twice adds no duplicate.
            GameObject ExistTicketPointObj = SearchChildByName(this.gameObject, objectName);
            if (ExistTicketPointObj != null)
            {
                return ExistTicketPointObj;
            }

            GameObject resource = null;
            // Loads the prefab from the editor asset folder by file name.
            resource = Resources.LoadAssetAtPath("Assets/WaterToss/Map/" + prefabName + ".prefab", typeof(GameObject)) as GameObject;
            if (resource != null)
            {
                GameObject obj = Instantiate(resource) as GameObject;
                if (obj != null)
                {
                    obj.name = objectName;
                    this.transform.AttachChild(obj.transform, false);
                    return obj;
                }
            }
        }
        else
        {
            // During play a new instance is always created through the repository, with no check
            // for an existing child.
            GameObject ticket = Repository.Instantiate(prefabName);
            ticket.name = objectName;
            this.transform.AttachChild(ticket.transform, false);
            return ticket;
        }

        // Reached only in edit mode, when the prefab is not found or instantiation gives no
        // GameObject.
        return null;
    }

    /// <summary>
    /// 스테이지 외곽에 스테이지 이름 라벨을 업데이트한다.
    /// </summary>
    public void UpdateStageNameLabel()
    {
        // Without the label child nothing is laid out. Otherwise the label sits just below the
        // stage and slightly in front of it.
        GameObject label = SearchChildByName(this.gameObject, "MajorStageNameLabel");
        if (label != null)
        {
            label.transform.localPosition = new Vector3(0.0f, -0.040f, -0.01f);
        }
        else
        {
            return;
        }

        // 스프라이트 픽셀 사이즈에 대한 단위화 값
        float PIXEL_SCALE = 0.0325f / 41.6f;

        // 각 외관 비트맵 높이 픽셀
        float TEXTURE_HEIGHT = 65f;
        // Pixel constants below are converted to local units by multiplying by PIXEL_SCALE.
        float TEXTURE_CITYX_SPRITE_MARGIN = 15f;

        // 각 인터벌
        float TEXTURE_COUNTRY_SPRITE_PIXEL_MARGIN = 44f;
        float TEXTURE_CITYX_COUNTRY_PIXEL_MARGIN = 10f;
        float TEXTURE_COUNTRY_LEFT_PIXEL_MARGIN = 20f;
        float TEXTURE_COUNTRY_SHADOW_PIXEL_MARGIN = 10f;

        GameObject cityObject = SearchChildByName(this.gameObject, "CityLabelTextMesh");
        if (cityObject == null)
        {
            return;
        }

        TextMesh cityTextMesh = cityObject.GetComponent<TextMesh>();
        cityTextMesh.text = Info.cityLabelText;

        // Measures the city text in pixels with the text mesh's font settings, then scales the
        // size into local units.
        Vector2 cityTextSize = new GUIStyle()
            {
                font = cityTextMesh.font,
                fontSize = cityTextMesh.fontSize,
                fontStyle = cityTextMesh.fontStyle
            }.CalcSize(new GUIContent(Info.cityLabelText));
        cityTextSize *= PIXEL_SCALE;

        // Puts the city text half the background height below the label origin: −32.5 px times
        // PIXEL_SCALE.
        float metersFromLabelTextMeshCenterToLowerFilesOfLabelTextMesh = (-TEXTURE_HEIGHT * 0.5f) * PIXEL_SCALE;

        cityObject.transform.localPosition = new Vector3(
            cityObject.transform.localPosition.x,
            metersFromLabelTextMeshCenterToLowerFilesOfLabelTextMesh, cityObject.transform.localPosition.z);

        int pixelCityBgWidth = 0;

        GameObject cityBgObject = SearchChildByName(this.gameObject, "NameLabelSprite0");
        if (cityBgObject == null)
        {
            return;
        }

        tk2dSlicedSprite citySprite = cityBgObject.GetComponent<tk2dSlicedSprite>();
        // Converts the text width back to pixels and adds a 15 px margin on each side. An 80 px
        // text gives 80 + 30 = 110.
        pixelCityBgWidth = Mathf.CeilToInt(cityTextSize.x / PIXEL_SCALE + TEXTURE_CITYX_SPRITE_MARGIN * 2);
        // Rounds an odd width up to the next even one, e.g. 111 becomes 112, so the later
        // half-width divisions are exact.
        pixelCityBgWidth = pixelCityBgWidth + (pixelCityBgWidth % 2);
        citySprite.dimensions = new Vector2(pixelCityBgWidth, TEXTURE_HEIGHT);

        Vector2 countryTextSize;

        GameObject countryObject = SearchChildByName(this.gameObject, "CountryLabelTextMesh");
        if (countryObject == null)
        {
            return;
        }

        TextMesh countryTextMesh = countryObject.GetComponent<TextMesh>();
        countryTextMesh.text = Info.countryLabelText;

        countryTextSize = new GUIStyle()
            {
                font = countryTextMesh.font,
                fontSize = countryTextMesh.fontSize,
                fontStyle = countryTextMesh.fontStyle
            }.CalcSize(new GUIContent(Info.countryLabelText));
        countryTextSize *= PIXEL_SCALE;

        int pixelCountryBgWidth = 0;
        GameObject countryBgObject = SearchChildByName(this.gameObject, "NameLabelSprite1");
        if (countryBgObject == null)
        {
            return;
        }

        tk2dSlicedSprite countrySprite = countryBgObject.GetComponent<tk2dSlicedSprite>();
        // Uses a 10 px margin on each side of the country text. A 40 px text gives a 60 px
        // background.
        pixelCountryBgWidth = Mathf.CeilToInt(countryTextSize.x / PIXEL_SCALE + TEXTURE_CITYX_COUNTRY_PIXEL_MARGIN * 2);
        pixelCountryBgWidth = pixelCountryBgWidth + (pixelCountryBgWidth % 2);
        // The country background height is the 44 px constant rather than the 65 px city height.
        countrySprite.dimensions = new Vector2(pixelCountryBgWidth, TEXTURE_COUNTRY_SPRITE_PIXEL_MARGIN);

        // Places the country background at half the city background width. The integer division is
        // exact because that width was made even.
        float metersFromCountryLabelZeroPointToTextMeshCenterOfCountryLabelTextMesh = (pixelCityBgWidth / 2) * PIXEL_SCALE;
        // Drops the country background 65 + 20 = 85 px below the label origin.
        float metersFromCountryLabelZeroPointToBottomOfCountryLabelTextMesh = -(TEXTURE_HEIGHT + TEXTURE_COUNTRY_LEFT_PIXEL_MARGIN) * PIXEL_SCALE;

        countrySprite.transform.localPosition = new Vector3(
            metersFromCountryLabelZeroPointToTextMeshCenterOfCountryLabelTextMesh,
            metersFromCountryLabelZeroPointToBottomOfCountryLabelTextMesh,
            countrySprite.transform.localPosition.z
        );

        GameObject countryTextObj = SearchChildByName(this.gameObject, "CountryLabelTextMesh");
        if (countryTextObj == null)
        {
            return;
        }

        // Centres the country text inside its background: half its width across and half its 44 px
        // height up.
        float metersFromChildZeroPointToTextMeshCenterOfCountryLabelTextMeshCenter = (pixelCountryBgWidth * 0.5f) * PIXEL_SCALE;
        float metersFromChildZeroPointToTextMeshCenterOfCountryLabelTextMeshVertical = TEXTURE_COUNTRY_SPRITE_PIXEL_MARGIN * 0.5f * PIXEL_SCALE;

        countryTextObj.transform.localPosition = new Vector3(
            metersFromChildZeroPointToTextMeshCenterOfCountryLabelTextMeshCenter,
            metersFromChildZeroPointToTextMeshCenterOfCountryLabelTextMeshVertical,
            countryTextObj.transform.localPosition.z
        );

        GameObject nameLabelspriteShadowObj = SearchChildByName(this.gameObject, "NameLabelSprite_Shadow");
        if (nameLabelspriteShadowObj == null)
        {
            return;
        }

        // Starts the shadow 10 px inside the city background's left half and one city height (65
        // px) down.
        float metersFromCountryLabelZeroPointToShadowSpriteTextMeshCenterCountryLabelTextMeshCenter = -(pixelCityBgWidth * 0.5f - TEXTURE_COUNTRY_SHADOW_PIXEL_MARGIN) * PIXEL_SCALE;
        float metersFromCountryLabelZeroPointToShadowSpriteTextMeshCenterCountryLabelTextMeshVertical = -TEXTURE_HEIGHT * PIXEL_SCALE;

        nameLabelspriteShadowObj.transform.localPosition = new Vector3(
            metersFromCountryLabelZeroPointToShadowSpriteTextMeshCenterCountryLabelTextMeshCenter,
            metersFromCountryLabelZeroPointToShadowSpriteTextMeshCenterCountryLabelTextMeshVertical,
            nameLabelspriteShadowObj.transform.localPosition.z
        );

        tk2dSlicedSprite citysprite = nameLabelspriteShadowObj.GetComponent<tk2dSlicedSprite>();
        // Makes the shadow span both backgrounds minus 10 px at each end. For 110 and 60 px
        // backgrounds that is 110 + 60 − 20 = 150.
        citysprite.dimensions = new Vector2(pixelCityBgWidth + pixelCountryBgWidth - (TEXTURE_COUNTRY_SHADOW_PIXEL_MARGIN * 2), citysprite.dimensions.y);
    }

    public string FindStageSpriteName(bool isPressed)
    {
        // 최종 스테이지는 스프라이트가 고정이다.
        if( this.Number == Model.GameInfo.MaximumPlayableStageCount )
        {
            // The stage numbered as the maximum playable count uses this sprite whatever its kind
            // or state.
            return "UnderConstructionStage";
        }

        if (this.Type == StageKind.Normal)
        {
            // A stage that is not playable gets the "Uncleared" sprite. Playable stages pick their
            // sprite by area.
            bool isCleared = Model.GameInfo.IsPlayableStage(this.Number) == false;
            if (isCleared)
            {
                if (isPressed)
                {
                    return "UnclearedStageButton1_Touch";
                }
                else
                {
                    return "UnclearedStageButton1";
                }
            }
            else
            {
                // Red uses set 1 for Normal stages; any other area uses set 3. Major stages use
                // sets 2 and 4 in the same way.
                if (_AreaKind == AreaKind.Red)
                {
                    if( isPressed )
                    {
                        return "StageButton1_Touch";
                    }
                    else
                    {
                        return "StageButton1";
                    }
                }
                else
                {
                    if (isPressed)
                    {
                        return "StageButton3_Touch";
                    }
                    else
                    {
                        return "StageButton3";
                    }
                }
            }
        }
        else if( this.Type == MapStageSetup.StageKind.Major )
        {
            bool isCleared = Model.GameInfo.IsPlayableStage(this.Number) == false;
            if( isCleared )
            {
                if (isPressed)
                {
                    return "UnclearedStageButton2_Touch";
                }
                else
                {
                    return "UnclearedStageButton2";
                }
            }
            else
            {
                if (_AreaKind == AreaKind.Red)
                {
                    if (isPressed)
                    {
                        return "StageButton2_Touch";
                    }
                    else
                    {
                        return "StageButton2";
                    }
                }
                else
                {
                    if (isPressed)
                    {
                        return "StageButton4_Touch";
                    }
                    else
                    {
                        return "StageButton4";
                    }
                }
            }
        }
        else if (this.Type == MapStageSetup.StageKind.Pinball)
        {
            // Pinball stages show the disabled button when not playable. Each branch returns the
            // "_Touch" name when pressed.
            bool isDiabled = this.Type == MapStageSetup.StageKind.Pinball && Model.GameInfo.IsPlayableStage(this.Number) == false;
            if (isDiabled)
            {
                if (isPressed)
                {
                    return "BonusStageButton_Disabled_Touch";
                }
                else
                {
                    return "BonusStageButton_Disabled";
                }
            }
            else
            {
                if (isPressed)
                {
                    return "BonusStageButton_Touch";
                }
                else
                {
                    return "BonusStageButton";
                }
            }
        }
        else
        {
            // Logs an unknown kind and returns an empty name.
            Debug.LogError("Unknown StageType: " + this.Type.ToString() + ", StageType: " + this.Type.ToString() + ", Pressed: " + isPressed.ToString());

            return string.Empty;
        }
    }

    public Vector3 FindStageNumberLabelOffset(bool isPressed)
    {
        /// [중요] 최종 스테이지는 출력을 이동시킨다.
        if (this.Number == Model.GameInfo.MaximumPlayableStageCount)
        {
			// Moves the number label far below the stage so it is out of view.
			return new Vector3(0, -10000.0f, 0);
        }

        Vector3 result = Vector3.zero;

        if (this.Type == StageKind.Normal)
        {
            // A pressed button lowers the label by 0.0078125. A Normal label then sits at 0.012 −
            // 0.0078125 = 0.0041875.
            result.y = 0.0120f;

            if (isPressed == true)
            {
                result.y += -0.0078125f;
            }
            else
            {
                result.y = result.y;
            }

            return result;
        }
        else if (this.Type == StageKind.Major)
        {
            // Major and Pinball stages place the label higher than Normal stages.
            result.y = 0.0185f;

            if (isPressed == true)
            {
                result.y += -0.0078125f;
            }
            else
            {
                result.y = result.y;
            }

            return result;
        }
        else if (this.Type == StageKind.Pinball)
        {
            result.y = 0.0185f;

            if (isPressed == true)
            {
                result.y += -0.0078125f;
            }
            else
            {
                result.y = result.y;
            }

            return result;

        }
        else
        {
            Debug.LogError("Unknown StageType: " + this.Type.ToString());

            return result;
        }
    }

    public Color FindStageNumberColor()
    {
        // 최종 스테이지는 출력하지 않는다.
        if (this.Number == Model.GameInfo.MaximumPlayableStageCount)
        {
            // Fully transparent, so no number shows on the final stage.
            return new Color(0, 0, 0, 0);
        }

        if (this.Type == StageKind.Normal || this.Type == StageKind.Major)
        {
            // Normal and Major stages share one grey; Pinball stages use a darker one.
            return new Color(108.0f / 255.0f, 121.0f / 255.0f, 127.0f / 255.0f, 1.0f);
        }
        else if (this.Type == StageKind.Pinball)
        {
            return new Color(58.0f / 255.0f, 65.0f / 255.0f, 70.0f / 255.0f, 1.0f);
        }

        Debug.LogError("Unknown StageType: " + this.Type.ToString());

        // Unknown kinds are logged and shown in magenta.
        return Color.magenta;
    }

    public string PickTrivia()
    {
        return Info.triviaText;
    }

    public void SetStageLabel(string label)
    {
        GameObject numberLabelObject = SearchChildByName(this.gameObject, "NumberLabelTextMesh");
        if (numberLabelObject == null)
        {
            return;
        }

        TextMesh mesh = numberLabelObject.GetComponent<TextMesh>();
        mesh.text = label;

        // Shrinks the character size by 0.001 per character, with a floor of 0.006. A 2-character
        // label gets 0.007, and 4 or more characters get 0.006.
        float fontSizeWithWordCount = Mathf.Max(0.009f - label.Length * 0.001f, 0.006f);
        mesh.characterSize = fontSizeWithWordCount;
    }

    /// <summary>
    /// 경로(Path) 에셋을 연결한다.
    /// </summary>
    public void UpdatePathToNextStage()
    {
        if (this.gameObject == null)
        {
            return;
        }

        if (this.gameObject.transform == null)
        {
            return;
        }

        if (this.gameObject.transform.parent == null)
        {
            return;
        }

        // Caches the first object named with the "Path" prefix, which may be the stage itself.
        if (_pathContainer == null)
        {
            _pathContainer = SearchChildByName(this.gameObject, "Path");
        }

        if (_pathContainer == null)
        {
            return;
        }

        // In a player build at runtime the path container is hidden. In the editor, whether
        // playing or not, it stays as it is.
        if (!Application.isEditor && Application.isPlaying)
        {
            _pathContainer.SetActive(false);
            return;
        }
    }

    private void UpdateStageSprite(bool isPressed)
    {
        tk2dSprite spr = this.gameObject.GetComponent<tk2dSprite>();
        int sid = spr.GetSpriteIdByName( FindStageSpriteName(isPressed) );
        // Sets the sprite only when the id differs, so unchanged states cost nothing.
        if (spr.spriteId != sid)
        {
            spr.SetSprite(spr.GetSpriteIdByName(FindStageSpriteName(isPressed)));
        }

        BoxCollider bcollider = this.gameObject.GetComponent<BoxCollider>();
        // Fits the collider to the rendered sprite whenever its size differs. The center is the
        // bounds center minus the object's world position.
        if (bcollider.size != spr.renderer.bounds.size)
        {
            bcollider.size = spr.renderer.bounds.size;
            bcollider.center = spr.renderer.bounds.center - this.gameObject.transform.position;
        }
    }

    private void UpdateNumberLabel()
    {
        GameObject numberLabelObject = SearchChildByName(this.gameObject, "NumberLabelTextMesh");
        if (numberLabelObject == null)
        {
            return;
        }

        // Uses the unpressed offset; UpdateStage applies the pressed offset later.
        numberLabelObject.transform.localPosition = FindStageNumberLabelOffset(false);
        TextMesh mesh = numberLabelObject.GetComponent<TextMesh>();
        mesh.color = FindStageNumberColor();
        mesh.text = this.Number.ToString();
    }

    private void UpdatePinballStageLabel()
    {
        // Inactive objects and non-pinball stages keep their labels unchanged.
        if( !gameObject.activeSelf )
            return;
        if( Type != MapStageSetup.StageKind.Pinball )
            return;
        if( _label_disabled == null || _label_enabled == null || _label_goldText != null )
        {
            // "Disabled" and "Enabled" are looked up under the stage, and "GoldText" under the
            // enabled label.
            _label_disabled = gameObject.FindChildByName("Disabled", false);
            _label_enabled = gameObject.FindChildByName("Enabled", false);
            _label_goldText = _label_enabled.FindChildByName("GoldText", false);
        }

        // Any child still missing leaves the labels unchanged.
        if( _label_disabled == null || _label_enabled == null || _label_goldText == null )
            return;

        // A cleared side stage, or any stage numbered below the next stage, shows the disabled
        // label. All other stages show the enabled label with its gold text.
        if( WaterToss.Model.Data.IsSideStageNumber(Number) && WaterToss.Model.GameInfo.ReadyonlyClearedSideStages.Contains(Number) )
        {
            _label_disabled.SetActive(true);
            _label_enabled.SetActive(false);
        }
        else if( Number < WaterToss.Model.GameInfo.NextStage )
        {
            _label_disabled.SetActive(true);
            _label_enabled.SetActive(false);
        }
        else
        {
            _label_disabled.SetActive(false);
            _label_enabled.SetActive(true);
        }
    }

    public void StartPinballStageAnimation()
    {
        if( !gameObject.activeSelf )
            return;
        if( Type != MapStageSetup.StageKind.Pinball )
            return;

        // Refreshes the labels first so the tween runs only when the enabled label is active.
        UpdatePinballStageLabel();

        if( !_label_enabled.activeSelf )
            return;

        // Pulses the enabled label's scale between 1 and 1.06 with ease-in-out. Each leg of the
        // ping-pong lasts 0.3333 s.
        TweenScale tween = TweenScale.Begin(_label_enabled, 0.3333f, Vector3.zero);
        tween.from = new Vector3(1.0f, 1.0f, 1.0f);
        tween.to = new Vector3(1.06f, 1.06f, 1.06f);
        tween.method = UITweener.Method.EaseInOut;
        tween.style = UITweener.Style.PingPong;

        return;
    }

    public void SetGoldText(string pinballGold)
    {
        if( !gameObject.activeSelf )
            return;
        if( Type != MapStageSetup.StageKind.Pinball )
            return;

        UpdatePinballStageLabel();

        // Runs only when the gold text child was found by the refresh above.
        if( _label_goldText == null )
            return;

        _label_goldText.GetComponent<TextMesh>().text = pinballGold;
        return;
    }

    public void UpdateStage(bool isNumberLabelViewable, bool isPressed)
    {
        // Deactivating the stage here makes UpdatePinballStageLabel return early below, so a
        // hidden stage keeps its old pinball labels.
        this.gameObject.SetActive(isNumberLabelViewable);

        // 스테이지 버튼 스프라이트를 업데이트한다.
        UpdateStageSprite(isPressed);
        GameObject numberLabelObject = gameObject.FindChildByName("NumberLabelTextMesh", false);
        // Moves the number label down when pressed, as FindStageNumberLabelOffset computes.
        numberLabelObject.transform.localPosition = FindStageNumberLabelOffset(isPressed);
        UpdatePinballStageLabel();
    }

    // Use this for initialization
    void Start()
    {
    }

	/// <summary>
	/// 몇번 지역인지의 값을 설정합니다.
	/// </summary>
	/// <param name="areaKind">지역번호가 설정된 변수.</param>
	public void SetStageAreaColor(AreaKind areaKind)
	{
		// Only stored here; the stage sprite shows the new area on the next UpdateStage or
		// FromMapStageAsset call.
		_AreaKind = areaKind;
	}
}
