namespace XiaoaiAgent.JSNativeInterop
{
    /// <summary>
    /// Tracks JS callback ids per method name. The lock is static, so all instances share one lock.
    /// </summary>
    internal class MethodIDManager
    {
        //For JS request, there can be multiple ids for a method, so we need to keep a list for each method
        private Dictionary<String, HashSet<Int64>> request_method_id_ = new();
        //For register method, there is only one id for a method, if the method is called again, the old id will be overwritten
        private Dictionary<String, Int64> register_method_id_ = new();

        public void AddMethodID(String method, Int64 id, Boolean is_request)
        {
            lock (MethodIDManager.lock_object_)
            {
                if (is_request)
                {
                    if (!request_method_id_.ContainsKey(method))
                        request_method_id_[method] = new HashSet<Int64>();

                    // A repeated id for the same method is stored only once.
                    request_method_id_[method].Add(id);
                }
                else
                {
                    register_method_id_[method] = id;
                }
            }
        }

        /// <summary>
        /// A request entry is handed out and then removed, so each request id is returned once.
        /// Register ids stay and are returned on every call. An unknown method yields an empty set.
        /// </summary>
        public HashSet<Int64> GetIDsForMethod(String method, Boolean is_request = false)
        {
            lock (MethodIDManager.lock_object_)
            {
                HashSet<Int64> ids = new();

                if (is_request)
                {
                    if (request_method_id_.ContainsKey(method))
                    {
                        ids = request_method_id_[method];
                        request_method_id_.Remove(method);
                    }
                }
                else
                {
                    Int64 id;

                    if (register_method_id_.TryGetValue(method, out id))
                    {
                        ids.Add(id);
                    }
                }
                return ids;
            }
        }

        private static readonly object lock_object_ = new();
    }
}
