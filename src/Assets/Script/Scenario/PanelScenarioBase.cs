/*
 * Base for the per-type scenario panels that PanelScenario loads. Start and Update forward to the
 * OnStart and OnUpdate hooks, and each virtual member has a default, so a subclass overrides only
 * what it uses. BringIn activates the panel and calls SetScenarioPage, Dismiss resets the panel
 * before deactivating it, and the effect hooks default to reporting done.
 */
using UnityEngine;

public abstract class PanelScenarioBase : MonoBehaviour 
{
	public enum MenuType
	{
		SelectEpisode,
		SelectQuest,
		Max,
	}

	public GameObject _nullLeftPages = null;

	protected PanelScenario _panelScenario = null;
	/// <summary>
	/// When never assigned, it holds SelectEpisode, the enum's zero value.
	/// </summary>
	protected MenuType _type;

	void Awake()
	{
	}

	void Start()
	{
		OnStart();
	}

	void Update()
	{
		OnUpdate();
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	public virtual void Initialize( PanelScenario panelScenario )
	{
		_panelScenario = panelScenario;
	}

	public virtual void BringIn()
	{
		gameObject.SetActive( true );
		SetScenarioPage();
	}

	public virtual void Dismiss()
	{
		ResetPanel();
		gameObject.SetActive( false );
	}

	public virtual void SetScenarioPage()
	{
	}

	public virtual bool Back()
	{
		Dismiss();
		return true;
	}

	public virtual void HideLeftPages( bool hide )
	{
		_nullLeftPages.SetActive( !hide );
	}

	public virtual void HideScrollBar()
	{
	}

	public virtual void SelectMenu( GameObject menuItem )
	{
	}

	public virtual void PlayDrama( int index )
	{
	}

	public virtual void ResetPanel()
	{
	}

	public virtual void SetCurrentEffect()
	{
	}

	public virtual bool SetNextEffect()
	{
		return true;
	}

	public virtual bool IsEffectDone()
	{
		return true;
	}

	public virtual MenuType GetMenuType()
	{
		return _type;
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}
}
