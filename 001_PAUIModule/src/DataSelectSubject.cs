/*
 * Connects one page to the observers it is registered with, carrying selection traffic both ways.
 * Notify forwards a change request to each attached DataSelectObserver. Select is called by an
 * observer with the merged selection and raises DataSelected for the page's handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PAData;

namespace PAUIModule
{
    /// <summary>
    /// データ選択Subject
    /// </summary>
    public class DataSelectSubject
    {
        //データ選択（情報送信時の処理を登録）
        public event DataSelectDelegate DataSelected;

        /// <summary>
        /// 観察者リスト
        /// </summary>
        private readonly HashSet<DataSelectObserver> ObserverList = new HashSet<DataSelectObserver>();
        
        /// <summary>
        /// 観察者を追加する
        /// </summary>
        public void AddObserver(DataSelectObserver Observer)
        {
            if (Observer == null) return;
            // An observer already held is not added again, so it is notified once per call.
            if (!ObserverList.Contains(Observer))
            {
                ObserverList.Add(Observer);
            }
        }

        /// <summary>
        /// 観察者を削除する
        /// </summary>
        public void RemoveObserver(DataSelectObserver Observer)
        {
            if (Observer == null) return;
            if (ObserverList.Contains(Observer))
            {
                ObserverList.Remove(Observer);
            }
        }

        /// <summary>
        /// 観察者に通知
        /// </summary>
        public void Notify(DataSelectParameter.Notify Parameter, MainData MainData)
        {
            // Loops over a copy, so an observer that detaches during its Notify does not break the
            // loop.
            foreach(var elem in ObserverList.ToList())
            {
                elem.Notify(this, Parameter, MainData);
            }
        }

        /// <summary>
        /// 自身が存在するページから呼び出される
        /// </summary>
        public void Select(DataSelectParameter.Select Parameter)
        {
            // With no handler attached the selection is simply dropped.
            DataSelected?.Invoke(Parameter);
        }
    }
}
