/// <summary>
/// Holds a typed reference to a network component together with its id. Setting either side updates
/// the other, with -1 meaning none. The getter looks the component up by id again whenever the
/// cached object tests false, as a destroyed Unity object does. A component of another type
/// resolves to null through the as cast.
/// </summary>
public class NetworkComponentInstance<T> where T: NetworkComponent
{
    private T component_;

    public T component
    {
        get
        {
            if (!component_)
            {
                component_ = Network.Scene.GetNetworkComponentById(componentId) as T;
            }
            return component_;
        }
        set
        {
            component_ = value;
            if (component_ != null)
            {
                componentId = component.id;
            }
            else
            {
                componentId = -1;
            }
        }
    }

    private int componentId_ = -1;

    public int componentId
    {
        get { return componentId_; }
        set
        {
            componentId_ = value;
            component_ = Network.Scene.GetNetworkComponentById(componentId) as T;
        }
    }
}
