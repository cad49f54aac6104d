/*
 * Keeps a lasting map from an order number and position pair to a small unsigned internal id,
 * stored as comma-separated rows in a file in the working directory. The constructor loads the
 * map, new ids are saved later by a 30-second timer, and removals are saved at once. Methods that
 * change or scan the map lock on the dictionary itself, the same object saveMap locks while
 * writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Jalvefen.Windows.ASANetwork.Models;
using NLog;

namespace Jalvefen.Windows.ASANetwork
{

    internal class OrdersMap
    {
        /// <summary>
        /// Each key maps to one id, and GetOrderKey inverts this map, so ids must also be unique.
        /// </summary>
        private readonly Dictionary<OrderKey, uint> ordersMap = new Dictionary<OrderKey, uint>();

        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Started after each new id and after a failed save; Timer_Elapsed stops it, so each start
        /// gives one delayed save.
        /// </summary>
        private readonly Timer timerSaveMap = new Timer(30000);

        private readonly string mapFilePath = "orders_map.csv";

        public OrdersMap()
        {
            loadMap();
            timerSaveMap.Elapsed += Timer_Elapsed;
        }

        

        /// <summary>
        /// Throws KeyNotFoundException from the dictionary indexer when the pair is unknown.
        /// </summary>
        internal uint GetExistentOrderId(string orderNumber, int pos) => ordersMap[new OrderKey(orderNumber, pos)];

        internal bool OrderExists(string orderNumber, int pos) => ordersMap.ContainsKey(new OrderKey(orderNumber, pos));

        /// <summary>
        /// Returns the lowest positive id not yet used and records it for the pair, so ids freed by
        /// RemoveOrder are reused.
        /// </summary>
        internal uint GetNewInternalOrderId(string orderNumber, int pos)
        {
            lock (ordersMap)
            {
                if (OrderExists(orderNumber, pos))
                    throw new InvalidOperationException($"Order '{orderNumber}-{pos}' already exists!");

                uint newId = 0;
                try
                {
                    // The sorted ids are scanned for the first gap: with ids 1, 2, 4, index 2
                    // holds 4 instead of 3, so 3 is returned; with 1, 2, 3 there is no gap and Max
                    // + 1 gives 4.
                    uint[] ids = ordersMap.Values.OrderBy(id => id).ToArray();

                    for (int i = 0; i < ids.Count(); i++)
                    {
                        if (ids[i] != i + 1)
                            return newId = (uint)(i + 1);
                    }

                    if (ids.Count() == 0)
                        return newId = 1;
                    return newId = ids.Max() + 1;
                }
                finally
                {
                    // The finally block runs after the return value is set, so the pair is stored
                    // with that id and the timer schedules a save.
                    OrderKey orderKey = new OrderKey(orderNumber, pos);
                    if (!ordersMap.ContainsKey(orderKey))
                        ordersMap.Add(orderKey, newId);
                    timerSaveMap.Start();
                }
            }
        }

        internal OrderKey GetOrderKey(uint internalOrderId)
        {
            lock (ordersMap)
            {
                
                // Inverts the map on each call; ToDictionary throws if two keys share an id.
                Dictionary<uint, OrderKey> map = ordersMap.ToDictionary(k => k.Value, v => v.Key);
                if (!map.ContainsKey(internalOrderId))
                    throw new KeyNotFoundException($"Missing order with id '{internalOrderId}' inside of orders map!");

                return map[internalOrderId];
            }
        }

        internal void RemoveOrder(string orderNumber, int pos)
        {
            lock (ordersMap)
            {
                ordersMap.Remove(new OrderKey(orderNumber, pos));
                // Removal writes the file at once instead of waiting for the timer.
                saveMap();
            }
        }
        
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            logger?.Trace("Timer to save orders map hit elapsed event.");
            timerSaveMap.Stop();
            saveMap();
        }

        private void loadMap()
        {
            try
            {
                if (!File.Exists(mapFilePath))
                    return;

                // Each row is number,pos,id; a row without exactly three fields, a bad number or a
                // repeated key makes loading fail, and the exception is logged and rethrown so the
                // constructor fails.
                foreach (string savedMapRow in File.ReadAllLines(mapFilePath))
                {
                    string[] savedMapRowData = savedMapRow.Split(',');
                    if (savedMapRowData.Length != 3)
                        throw new InvalidDataException("Orders map has not the right format!");

                    string number = savedMapRowData[0];
                    int pos = int.Parse(savedMapRowData[1]);

                    uint newInternalOrderId = uint.Parse(savedMapRowData[2]);

                    ordersMap.Add(new OrderKey(number, pos), newInternalOrderId);
                }
            }
            catch (Exception ex)
            {
                logger?.Error(ex, $"Cannot load orders map properly. Check exception informations for more details.");
                throw ex;
            }
        }

        private void saveMap()
        {
            // tryCounter only grows after a failed attempt, so a save that works first time logs
            // try #0.
            bool saved = false;
            int tryCounter = 0;
            try
            {
                do
                {
                    try
                    {
                        // The map is read under its lock, as the timer's save runs beside new ids.
                        lock (ordersMap)
                        {
                            IEnumerable<string> orderMapRows = ordersMap.Select(kvp => string.Join(",", kvp.Key.Number, kvp.Key.Pos, kvp.Value));
                            File.WriteAllLines(mapFilePath, orderMapRows);
                        }
                        saved = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex, $"Cannot save orders map.");
                    }
                } while (++tryCounter < 3);

                // After three failed attempts the timer is restarted to retry in 30 seconds.
                if (!saved)
                {
                    logger?.Warn("Orders map has not been saved correctly. Restarting timer to try the save again.");
                    timerSaveMap.Start();
                }
            }
            finally
            {
                if (saved)
                    logger?.Info($"Orders map has been saved correctly at try #{tryCounter}.");
            }
        }
    }
}
