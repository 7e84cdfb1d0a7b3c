using EvteLio.Tx.Entities;

namespace EvteLio.Tx.View.Entities
{
    public abstract class EntityViewFactory
    {
		protected EntityViewFactory() {}

		/// <summary>
		/// Linking is tried only when creation returns null. Only linked views get the flag that
		/// EntityManager.Clear uses to spare them from Destroy.
		/// </summary>
		public EntityView CreateOrLinkEntityView(Entity entity)
		{
			EntityView view = CreateEntityView(entity);
			if (view == null)
			{
				view = LinkEntityView(entity);
				if (view != null)
					view.TXAccess.SetLinked();
			}
            return view;
        }

		/// <summary>
		/// New EntityView instance or null if none.
		/// </summary>
		protected abstract EntityView CreateEntityView(Entity entity);

		/// <summary>
		/// Found EntityView instance or null if none.
		/// </summary>
		protected abstract EntityView LinkEntityView(Entity entity);
    }
}
