/*
 * Resolves a DAL interface to a concrete class, caches the pair, and constructs the class on the
 * caller's Transfer. Every GetDALInstance and GetClass overload ends in GetClass(transfer,
 * hisDataObj), which looks the type up through a locked cache and then builds it. A null or
 * omitted transfer becomes a new non-transactional Transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 按接口取实现类：IOutOrderDAL → OutOrderDAL，建在给定的 Transfer 上
    /// </summary>
    public class ClassBuilder
    {
        /// <summary>
        /// A single shared instance, so the type cache is shared by all callers.
        /// </summary>
        private static readonly ClassBuilder instance = new ClassBuilder();
        private readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();

        public static ClassBuilder GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// DAL 工厂（即本对象）
        /// </summary>
        public ClassBuilder Factory
        {
            get { return this; }
        }

        public T GetDALInstance<T>()
        {
            return GetClass<T>();
        }

        public T GetDALInstance<T>(ITransfer transfer)
        {
            return GetClass<T>(transfer);
        }

        /// <summary>
        /// 不带事务：每条语句立即生效
        /// </summary>
        public T GetClass<T>()
        {
            return GetClass<T>(new Transfer(false));
        }

        public T GetClass<T>(ITransfer transfer)
        {
            return GetClass<T>(transfer, null);
        }

        public T GetClass<T>(ITransfer transfer, HISDataObj hisDataObj)
        {
            Type type = Implementation(typeof(T));
            if (transfer == null)
            {
                transfer = new Transfer(false);
            }
            ConstructorInfo withData = type.GetConstructor(new[] { typeof(ITransfer), typeof(HISDataObj) });
            // A (ITransfer, HISDataObj) constructor is preferred; otherwise Activator needs a
            // constructor that takes just the transfer, or it throws.
            object instance = withData != null ? withData.Invoke(new object[] { transfer, hisDataObj }) : Activator.CreateInstance(type, transfer);
            //DAL 带上调用方的操作上下文
            AbstractDAL dal = instance as AbstractDAL;
            // The context is filled in only when the constructor left it null, so a value set
            // there is kept.
            if (dal != null && dal.HisDataObj == null)
            {
                dal.HisDataObj = hisDataObj;
            }
            return (T)instance;
        }

        private Type Implementation(Type contract)
        {
            // The lock covers both the lookup and the assembly scan, and a successful scan is
            // cached per interface.
            lock (implementations)
            {
                Type type;
                if (!implementations.TryGetValue(contract, out type))
                {
                    // Drops the first character, so IOutOrderDAL gives OutOrderDAL. Only the
                    // interface's own assembly is searched, and without a name match the first
                    // implementing class found is used.
                    string name = contract.Name.Substring(1);
                    List<Type> found = contract.Assembly.GetTypes()
                        .Where(t => t.IsClass && !t.IsAbstract && contract.IsAssignableFrom(t)).ToList();
                    type = found.FirstOrDefault(t => t.Name == name) ?? found.FirstOrDefault();
                    if (type == null)
                    {
                        throw new InvalidOperationException("没有实现 " + contract.FullName + " 的类");
                    }
                    implementations[contract] = type;
                }
                return type;
            }
        }
    }
}
