/*
 * Models a building that turns input resources into output resources once per round. Initialize
 * must run first: it validates the config, takes the formula tied to EventType.None as the default
 * and builds the input batch from it. At each round start, StartNewRound picks the formula for
 * that round's event, falling back to the default, and resets the batch. At round end, EndRound
 * either gives a partly filled batch back to the inventory or, when the batch is full, plays the
 * UI animation, consumes the inputs and stores the outputs so the player can collect them one
 * resource type at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Cysharp.Threading.Tasks;
using System.Linq;

namespace Pelneno
{
    public class Building : MonoBehaviour
    {
        public BuildingConfigSO config;
        public UnityEvent OnBatchUpdated = new UnityEvent();

        private ConversionFormula defaultConversionFormula;
        private ConversionFormula currentFormula;
        private BuildingInputBatch inputBatch;
        private UI_Building uiBuilding;

        protected bool hasConvertedResources;
        protected List<ResourceType> convertedResources;
        public BuildingType Type => 
            config.type;
        public bool IsFunctioning { get; set; }
        public BuildingInputBatch InputBatch => inputBatch;
        /// <summary>
        /// This reads currentFormula, which stays null until StartNewRound has run.
        /// </summary>
        public List<ResourceType> OutputResources => currentFormula.output;
        public List<ResourceType> ConvertedResources => convertedResources;  
        public UI_Building UiBuilding
        {
            get => uiBuilding;
            set => SetUiBuilding(value);
        }
        public bool HasConvertedResources => hasConvertedResources;

        public virtual void Initialize()
        {
            CheckConfigRequirement();
            CheckDefaultConversionFormulaRequirement();
            CheckConversionFormulasValidity();
            CreateInputBatch();
            IsFunctioning = true;
        }

        protected virtual void SetUiBuilding(UI_Building uiBuilding)
        {
            this.uiBuilding = uiBuilding;
        }

        private void CheckConfigRequirement()
        {
            if (config == null)
                throw new Exception($"Building {gameObject.name} is missing its config.");
        }

        private void CheckDefaultConversionFormulaRequirement()
        {
            // The first formula with EventType.None is the fallback for any event that has no
            // formula of its own.
            defaultConversionFormula = config.conversionFormulas.FirstOrDefault(f => f.eventType == EventType.None);
            if(defaultConversionFormula == null)
                throw new Exception($"Building {gameObject.name} with type {config.type} is missing a default formula.");
        }
        
        private void CheckConversionFormulasValidity()
        {
            for (int i = 0; i < config.conversionFormulas.Count; i++)
            {
                var formula = config.conversionFormulas[i];
                // Inputs may not contain None, and every output must pass HasSingleValue. Inputs
                // are not held to that second rule, because a slot accepts any resource its type
                // Contains.
                if(formula.input.Count(r => r == ResourceType.None) > 0)
                    throw new Exception($"Building {gameObject.name} has invalid inputs in formula at index {i}.");
                if(formula.output.Count(r => !r.HasSingleValue()) > 0)
                    throw new Exception($"Building {gameObject.name} has invalid outputs in formula at index {i}.");
            }
        }

        private void CreateInputBatch()
        {
            // The batch is built from the default formula, so it exists before any round has
            // chosen a formula.
            inputBatch = new BuildingInputBatch(defaultConversionFormula);
            OnBatchUpdated?.Invoke();
        }

        private void ReinitializeInputBatch(ConversionFormula conversionFormula)
        {
            inputBatch.Initialize(conversionFormula);
            OnBatchUpdated?.Invoke();
        }

        private async UniTask ConvertResources() 
        {
            // Fake-typed buildings neither convert nor hand back their inputs.
            if (Type == BuildingType.Fake) 
                return;

            // A partly filled batch returns its inputs to the inventory instead of converting.
            if (!inputBatch.IsFull)
            {
                inputBatch.ReturnResources();
                return;
            }
            
            // The animation finishes before the inputs are emptied, and uiBuilding must be set by
            // this point.
            await uiBuilding.PlayConversionAnimation();
            inputBatch.ConsumeResources();

            // The outputs are copied so that ReturnConvertedResources can remove items without
            // changing the formula's own output list.
            convertedResources = new List<ResourceType>(OutputResources);
            GameLoopManager.Instance.UIManager.InformInventoryForResourcesToCollect(convertedResources);
            hasConvertedResources = true;
        }

        public void ReturnConvertedResources(ResourceType resourceType)
        {
            // The loop walks backwards so RemoveAt does not shift entries still to be visited.
            // Every entry of the given type is moved, so outputs A, B, A collected for A add two A
            // to the inventory and leave B.
            for (int i = convertedResources.Count - 1; i >= 0; i--)
            {   
                if (convertedResources[i] == resourceType) 
                {
                    GameLoopManager.Instance.Inventory.Add(convertedResources[i], 1, true);
                    Debug.Log($"<color>{config.type}:</color> +1 {convertedResources[i]}");
                    convertedResources.RemoveAt(i);
                }
            }
            // The flag stays true until every output type has been collected.
            hasConvertedResources = convertedResources.Count > 0;
        }

        public void StartNewRound(EventType eventType)
        {
            SetCurrentConversionFormula(eventType);
        }

        private void SetCurrentConversionFormula(EventType eventType)
        {
            // FirstOrDefault returns null when the event has no formula, and that null triggers
            // the fallback.
            currentFormula = config.conversionFormulas.FirstOrDefault(f => f.eventType == eventType);
            if(currentFormula == null)
                currentFormula = defaultConversionFormula;
            ReinitializeInputBatch(currentFormula);
        }

        public async UniTask EndRound()
        {
            await ConvertResources();
        }
    }
}
