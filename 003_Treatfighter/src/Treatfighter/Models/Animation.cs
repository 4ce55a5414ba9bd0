/*
 * Animation is both the stored row and, through its JSON attributes, the authored file form.
 * CreateAuthoredAnimation writes an IAnimation to a JSON file, and UpdateAuthoredAnimation and
 * DeleteAuthoredAnimation submit it as commands. Update applies an authored animation to storage
 * by AuthoredId, inserting a row or changing one and recording undo entries under the given index.
 */
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using SQLite;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Attributes;
using ChimaeraPlatform;

namespace Treatfighter.Models
{
    [Table("Animations")]
    public class Animation : AutoIncrementedTable, IAnimation, IAuthored
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("q")]
        public Quality Quality { get; set; }

        [JsonProperty("c")]
        public string Clip { get; set; }
        /// <summary>
        /// Copies only the four authored fields into a fresh Animation before serializing; failures
        /// while serializing or saving are logged and not thrown.
        /// </summary>
        public static void CreateAuthoredAnimation(IAnimation animation, string filePath)
        {
            try
            {
                var a = new Animation()
                {
                    AuthoredId = animation.AuthoredId,
                    Name = animation.Name,
                    Quality = animation.Quality,
                    Clip = animation.Clip,
                };
                string serAnimation = JsonConvert.SerializeObject(a, Formatting.Indented);
                Utilities.DataImporter.SaveResource(serAnimation, filePath);
            }
            catch (Exception e)
            {
                Logger.LogError($"CreateAuthoredAnimation: {e}");
            }
        }
        /// <summary>
        /// Builds the same copy as CreateAuthoredAnimation but submits it as an UpdateAnimation
        /// command instead of writing a file.
        /// </summary>
        public static void UpdateAuthoredAnimation(IAnimation animation)
        {
            Logger.Log($"[UpdateAuthoredAnimation] Updating animation! {animation.AuthoredId}");
            var a = new Animation()
            {
                AuthoredId = animation.AuthoredId,
                Name = animation.Name,
                Quality = animation.Quality,
                Clip = animation.Clip,
        };

            Command.Submit(TreatfighterCommand.UpdateAnimation, a);
        }

        /// <summary>
        /// Only the authored Guid is submitted; storage is not touched here.
        /// </summary>
        public static void DeleteAuthoredAnimation(Guid animationId)
        {
            Logger.Log($"[DeleteAuthoredAnimation] Deleting animation! {animationId}");
            Command.Submit(TreatfighterCommand.DeleteAnimation, animationId);
        }
        /// <summary>
        /// Looks up the row by AuthoredId. A new row is inserted and logged as added, while an
        /// existing row has each field passed through UndoLog.Do under index and is then saved.
        /// </summary>
        public static Animation Update(IAnimation aanim, int index)
        {
            var animation = StorageService.Single<Animation>(a => a.AuthoredId == aanim.AuthoredId);
            if (animation == null)
            {
                animation = new Animation()
                {
                    AuthoredId = aanim.AuthoredId,
                    Name = aanim.Name,
                    Quality = aanim.Quality,
                    Clip = aanim.Clip,
                };
                animation.Insert();
                // Inserted after the animation, with WasAdded set and the current block height
                // stored in DeletedHeight.
                new UndoLog()
                {
                    AuthoredId = aanim.AuthoredId,
                    WasAdded = true,
                    DeletedHeight = Chimaera.CurrentBlockHeight,
                    Index = index,
                }.Insert();
            }
            else
            {
                animation.AuthoredId = aanim.AuthoredId;
                UndoLog.Do(animation, "Name", aanim.Name, index);
                // Quality is passed as its int value.
                UndoLog.Do(animation, "Quality", (int)aanim.Quality, index);
                UndoLog.Do(animation, "Clip", aanim.Clip, index);
                animation.Save();
            }
            return animation;
        }
    }
}
