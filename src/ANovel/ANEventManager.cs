/*
 * Keeps the events that are running and the smaller wait list that holds back the scenario, and
 * runs them through update once a frame. update first delivers the queued triggers in order,
 * marking events whose skipTrigger matches. It then starts newly added events. Last, it either
 * updates each active event or finishes it. finish is the one exit path: it removes the event from
 * both lists, calls end only on events that were started, and queues their completeTrigger. A
 * trigger queued after the trigger loop has run waits for the next update.
 */
using System.Collections.Generic;

namespace ANovel
{
    /// <summary>
    /// 実行中のイベントを管理する
    /// 待ちイベントがある間はシナリオを進めない
    /// </summary>
    public class ANEventManager
    {
        public List<ANEvent> events = new List<ANEvent>();
        /// <summary>
        /// Always a subset of events, because addWaitEvent adds to both lists; waiting stays true
        /// while any entry remains.
        /// </summary>
        public List<ANEvent> waitEvents = new List<ANEvent>();
        /// <summary>
        /// First-in, first-out queue, drained from the front in update.
        /// </summary>
        List<string> triggers = new List<string>();

        public bool waiting
        {
            get
            {
                return waitEvents.Count > 0;
            }
        }

        /// <summary>
        /// Adding an event twice has no effect, and a new event stays inactive until startEvents
        /// runs.
        /// </summary>
        public void addEvent( ANEvent e )
        {
            if ( !events.Contains( e ) )
            {
                events.Add( e );
            }
        }

        /// <summary>
        /// 終了するまでシナリオを止めるイベント
        /// </summary>
        public void addWaitEvent( ANEvent e )
        {
            addEvent( e );
            if ( !waitEvents.Contains( e ) )
            {
                waitEvents.Add( e );
            }
        }

        /// <summary>
        /// トリガーを発行する、次のupdateで各イベントに届く
        /// </summary>
        public void addTrigger( string trigger )
        {
            triggers.Add( trigger );
        }

        /// <summary>
        /// Key "type" tests membership in the event's type list, and any other key compares the
        /// name. Example: containEvents("bgm", "type") returns every event whose type list holds
        /// "bgm".
        /// </summary>
        static bool match( ANEvent e, string value, string key )
        {
            if ( key == "type" )
            {
                return e.type.Contains( value );
            }
            return e.name == value;
        }

        public List<ANEvent> containEvents( string value, string key )
        {
            return events.FindAll( e => match( e, value, key ) );
        }

        public ANEvent containEvent( string value, string key )
        {
            return events.Find( e => match( e, value, key ) );
        }

        /// <summary>
        /// 該当するイベントを終了させる
        /// </summary>
        public void removeEvent( string value, string key )
        {
            // Loops over the separate list that FindAll returns, so finish can remove entries from
            // events during the loop.
            foreach ( ANEvent e in containEvents( value, key ) )
            {
                finish( e );
            }
        }

        /// <summary>
        /// 全イベントを破棄する(ロード時)
        /// </summary>
        public void clear()
        {
            // Drops everything without calling end and without queuing any completeTrigger.
            events.Clear();
            waitEvents.Clear();
            triggers.Clear();
        }

        /// <summary>
        /// 追加されたイベントを開始する
        /// initializeでendFlagが立ったものは開始せずに破棄
        /// </summary>
        public void startEvents()
        {
            // Loops over a copy because start or finish may change events; the Contains check
            // skips events that an earlier event's start has already removed.
            foreach ( ANEvent e in events.ToArray() )
            {
                if ( e.active || !events.Contains( e ) )
                {
                    continue;
                }
                // The flag was set before start, during initialize or by a skip trigger. Such an
                // event is dropped without start or end, and its completeTrigger is not queued.
                if ( e.endFlag )
                {
                    events.Remove( e );
                    waitEvents.Remove( e );
                    continue;
                }
                e.active = true;
                e.start();
                // An event that ends inside start is finished at once, so end runs and its
                // completeTrigger is queued.
                if ( e.endFlag )
                {
                    finish( e );
                }
            }
        }

        public void update( float tick )
        {
            // Triggers queued while this loop runs, for example by an event's trigger handler, are
            // delivered in this same loop.
            while ( triggers.Count > 0 )
            {
                string trigger = triggers[0];
                triggers.RemoveAt( 0 );
                foreach ( ANEvent e in events.ToArray() )
                {
                    if ( e.skipTrigger == trigger )
                    {
                        // This only marks the event; the loop below finishes it, or startEvents
                        // drops it without end if it had not started yet.
                        e.endFlag = true;
                    }
                    e.trigger( trigger );
                }
            }
            // Starting here, before the update loop, gives events added since the last frame their
            // first update in this frame.
            startEvents();
            foreach ( ANEvent e in events.ToArray() )
            {
                if ( !events.Contains( e ) || !e.active )
                {
                    continue;
                }
                // An event already flagged or past its limit is finished without update. Otherwise
                // it updates first, and is finished in the same pass if update set endFlag.
                if ( !e.endFlag && !e.endCheck( tick ) )
                {
                    e.update( tick );
                }
                else
                {
                    finish( e );
                    continue;
                }
                if ( e.endFlag )
                {
                    finish( e );
                }
            }
        }

        void finish( ANEvent e )
        {
            // When Remove fails, the event was already finished, so end and the completeTrigger
            // happen at most once per event.
            if ( !events.Remove( e ) )
            {
                return;
            }
            waitEvents.Remove( e );
            e.endFlag = true;
            // An event removed before it was started, for example by removeEvent, ends without
            // end() and without its completeTrigger.
            if ( e.active )
            {
                e.end();
                if ( !string.IsNullOrEmpty( e.completeTrigger ) )
                {
                    addTrigger( e.completeTrigger );
                }
            }
        }
    }
}
