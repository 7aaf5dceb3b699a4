/*
 * Base object that records its owning container and a destroyed flag. Destroy runs the OnDestroy
 * hook, unregisters from the container, then sets the flag, so any later Destroy call returns at
 * once.
 */
using UnityEngine;

namespace Melvezo
{
/// <summary>
/// 오브젝트 하나.
/// </summary>
public class Entity : IEntity
{
	private bool				isDestroyed;
	private IEntityContainer	entityContainer;

	public bool					IsDestroyed { get { return isDestroyed; } protected set { isDestroyed = value; } }
	public IEntityContainer		EntityContainer { get { return entityContainer; } protected set { entityContainer = value; } }

	public virtual	void	Update ()
	{}

	public virtual void Destroy()
	{
		if ( IsDestroyed )
			return;

		OnDestroy();
		// EntityContainer is set by OnRegistered and must be non-null by this point.
		EntityContainer.Unregister( this );
		IsDestroyed = true;
	}

	public virtual void OnRegistered ( IEntityContainer _container )
	{
		EntityContainer = _container;
	}

	public virtual void OnUnregistering()
	{
		EntityContainer  = null;
	}

	protected virtual void OnDestroy()
	{}
}

}
