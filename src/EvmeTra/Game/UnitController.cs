using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvmeTra.Game.AreaTrigger;
using System;
using EvmeTra.Game.Player;

namespace EvmeTra.Game
{
    /// <summary>
    /// Base for all units. It caches the transform and hit marker, forwards Unity lifecycle calls
    /// to virtual hooks, and moves the unit between the ally and enemy sides.
    /// </summary>
    [Serializable]
    public abstract class UnitController : MonoBehaviour, IDestructible
    {

        [SerializeField]
        private float _maxHealth = 100.0f;


        /// <summary>
        /// Використання базової конфіігурації
        /// </summary>
        [SerializeField]
        private bool _useDefaultConfig;

        /// <summary>
        /// Використання адаптивних параметрів
        /// </summary>
        [SerializeField]
        private bool _useAdaptiveConfig;

        /// <summary>
        /// Рівень юніта
        /// </summary>
        [SerializeField]
        private int _level;

        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Стандартні дії юніта
        /// </summary>
        public enum UnitMovementType
        {
            Forward = 0,
            Backward = 1,
            CustomLookPoint = 2,
        }

        /// <summary>
        /// Область огляду юніта
        /// </summary>
        [SerializeField]
        private ViewAreaTrigger _viewArea;

        /// <summary>
        /// Чи звертає увагу на те шо в нього стріляють і чи допомагає на провокації інших юнітів
        /// </summary>
        [SerializeField]
        private bool _social = false;

        [SerializeField]
        private float _socialRadius = 0f;

        /// <summary>
        /// Відтворення звуку боолючки
        /// </summary>
        private float _nextPlayHurtSound;

        /// <summary>
        /// Локальний юнит
        /// </summary>
        [SerializeField]
        private bool _isLocal = true;

        /// <summary>
        /// Посилання на Transform
        /// </summary>
        private Transform _transform;

        /// <summary>
        /// Компонент по якому можна нанести урон юніту
        /// </summary>
        private HitMarker _hitMarker;

        /// <summary>
        /// Ціль для атаки
        /// </summary>
        private Transform _attackTarget;

        /// <summary>
        /// Ціль для руху
        /// </summary>
        private Transform _moveTarget;

        /// <summary>
        /// Чі треба орієнтуватись на ціль при атаці
        /// </summary>
        private bool _rotateToTarget;

        /// <summary>
        /// Використання нового AI
        /// </summary>
        [SerializeField]
        private bool _newVersionAI;

        /// <summary>
        /// Чи може юніт атакувати
        /// </summary>
        [SerializeField]
        private bool _canAttack =true;

        /// <summary>
        /// Рендерер моделі
        /// </summary>
        [SerializeField]
        private Renderer _Renderer;
        
        /// <summary>
        /// Unity does not serialize interface-typed fields through SerializeField, so the behaviour
        /// has to be assigned through MyBehavior at runtime.
        /// </summary>
        [SerializeField]
        private IBehavior _myBehavior;

        /// <summary>
        /// Подія по якій повідомляться про отриманий юнітом урон
        /// </summary>
        public event Action<float, Attacker> OnDamageRecievedEvent;

        //=============================
        #region PROPERTIES
        //=============================

        /// <summary>
        /// повертає чи дикористовуються конфіг для базових параметрів
        /// </summary>
        public bool UseDefaultConfig
        {
            get
            {
                return _useDefaultConfig;
            }
        }

        /// <summary>
        /// Повертає чи прцює адаптувння
        /// </summary>
        public bool UseAdaptiveConfig
        {
            get
            {
                return _useAdaptiveConfig;
            }
        }

        /// <summary>
        /// Повертає поточний рівень
        /// </summary>
        public int Level
        {
            get
            {
                return _level;
            }
        }

        /// <summary>
        /// Повертає максимальну кількість здоров'я
        /// </summary>
        public float MaxHealth
        {
            get
            {
                return _maxHealth;
            }
        }

        /// <summary>
        /// Повертає чи локальний юнит
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return _isLocal;
            }

            set
            {
                _isLocal = value;
            }
        }

        /// <summary>
        /// Повертає посилання на Transform компонент
        /// </summary>
        public Transform Transform
        {
            get
            {
                return _transform;
            }
        }

        /// <summary>
        /// Повертає компонент для нанесення пошкоджень
        /// </summary>
        public HitMarker HitMarker
        {
            get
            {
                return _hitMarker;
            }
        }

        /// <summary>
        /// Повертає цільдля атаки
        /// </summary>
        public virtual Transform AttackTarget
        {
            get
            {
                return _attackTarget;
            }
            set
            {
                // The setter also writes ViewArea.CurrentItem, so the view area must be assigned
                // before any target is set, including null.
                this._attackTarget = value;
                this.ViewArea.CurrentItem = this._attackTarget;

                // With the old AI, a target change also triggers rotation through
                // OnAttackTargetChanged. The new AI is informed by SetAttackTarget instead.
                if (!NewVersionAI)
                {
                    OnAttackTargetChanged();
                }
            }
        }

        /// <summary>
        /// Повертає цільдля руху
        /// </summary>
        public Transform MoveTarget
        {
            get
            {
                return _moveTarget;
            }
        }

        /// <summary>
        /// Повертає або вствнолює чи треба орієнтуватись на ціль
        /// </summary>
        public bool RotateToTarget
        {
            get
            {
                return _rotateToTarget;
            }
            set
            {
                // Turning rotation on without an attack target is ignored. Turning it off always
                // applies and rotates.
                if (this.AttackTarget == null && value)
                {
                    return;
                }
                _rotateToTarget = value;
                RotateToAttackTarget();
            }
        }

        /// <summary>
        /// Повертає чи працює нова версія AI
        /// </summary>
        public bool NewVersionAI
        {
            get
            {
                return _newVersionAI;
            }

            set
            {
                _newVersionAI = value;
            }
        }

        /// <summary>
        /// Повертає поведінку юніта
        /// </summary>
        public IBehavior MyBehavior
        {
            get
            {
                return _myBehavior;
            }

            set
            {
                _myBehavior = value;
            }
        }

        /// <summary>
        /// Повертаж аниматор юнита
        /// </summary>
        public Animator Animator
        {
            get
            {
                return _animator;
            }
        }

        /// <summary>
        /// Повертає область звідки ведетсья спостережння гравцями
        /// </summary>
        public ViewAreaTrigger ViewArea
        {
            get
            {
                return _viewArea;
            }
        }

        /// <summary>
        /// Повертає чи юніт падає
        /// </summary>
        public bool IsFallDown
        {
            get;
            protected set;
        }

        public float SocialRadius
        {
            get
            {
                return _socialRadius;
            }

            set
            {
                // A negative radius is stored as 0, for example -3 becomes 0.
                if (value >= 0f)
                {
                    _socialRadius = value;
                }
                else if (value <= 0f)
                {
                    _socialRadius = 0f;
                }
            }
        }

        public bool CanAttack
        {
            get {
                return this._canAttack;
            }
            set {
                this._canAttack = value;
            }
        }

        #endregion
        //=============================

        //=============================
        #region UNITY_METHODS
        //=============================

        /// <summary>
        /// Метод котрий викликається у виконанні ініціалізації компонента
        /// </summary>
        private void Awake()
        {
            this._transform = this.transform;
            this._hitMarker = this.GetComponent<HitMarker>();
            // Every unit ends up with a HitMarker. It is added before OnCreate, so subclasses can
            // rely on it there.
            if (this._hitMarker == null)
            {
                this._hitMarker = gameObject.AddComponent<HitMarker>();
            }

            OnCreate();
        }

        /// <summary>
        /// Метод котрий викликається після Awake для себе у Start
        /// </summary>
        private void Start()
        {
            if (this._viewArea != null)
            {
            }

            OnStart();
        }

        /// <summary>
        /// Метод котрий викликається у Update
        /// </summary>
        private void Update()
        {
            OnUpdate();
        }

        /// <summary>
        /// Метод котрий викликається при знищенні компонента
        /// </summary>
        private void OnDestroy()
        {
            OnReleaseResource();
        }

        #endregion
        //=============================

        //=============================
        #region UNIT PARAMETERS
        //=============================

        /// <summary>
        /// Орієнтувати юніта у напрямку цілі атаки
        /// </summary>
        protected virtual void RotateToAttackTarget()
        {
            // Rotates the Animator's transform, so the animator reference must be assigned.
            RotateToAttackTarget(this.Animator.transform);
        }

        protected void RotateToAttackTarget(Transform rotateTransform)
        {
        }

        /// <summary>
        /// Викликається при зміні цілі для атаки
        /// </summary>
        protected virtual void OnAttackTargetChanged()
        {
            RotateToAttackTarget();
        }

        public virtual void OnDamage(float damage, Attacker attackedUnit = null)
        {
            // Damage without an attacker, or with an attacker lacking a transform, is dropped
            // entirely and no event is raised.
            if (attackedUnit == null || attackedUnit.transform == null)
            {
                return;
            }
           
            // Raised before the social check, so listeners hear about all damage, including zero
            // and from non-social units.
            RaiseOnDamageRecievedEvent(damage, attackedUnit);

            if (!_social || damage <= 0)
            {
                return;
            }

            if (this._socialRadius > 0)
            {
            }
        }

        /// <summary>
        /// Повертає дані рендерера моделі
        /// </summary>
        public Renderer GetRenderer()
        {
            return this._Renderer;
        }

        private void ModelOnDamage(float offset)
        {
        }


        /// <summary>
        /// Рисує сферу виявку юнита
        /// </summary>
        private void OnDrawGizmos()
        {
            // Shows the alert radius in the scene view for social units only.
            if (_social)
            {
                Gizmos.color = new Color(0, 1, 1, 0.2f);
                Gizmos.DrawSphere(transform.position, _socialRadius);
            }
        }

        protected virtual void OnStandUpComplited()
        {
        }

        /// <summary>
        /// After the given seconds, lets the unit attack again, clears the fall flag, and then
        /// calls the stand-up hook.
        /// </summary>
        private IEnumerator EnablePathFinder(float time)
        {
            yield return new WaitForSeconds(time);
            this.CanAttack = true;
            this.IsFallDown = false;

            OnStandUpComplited();
        }

        /// <summary>
        /// Встановлення радіусу огляду юніта
        /// </summary>
        public void SetViewRadius(float radius)
        {
            // Requires the view area to be assigned.
            this._viewArea.SetRadius(radius);
        }

        /// <summary>
        /// Відкат всієї групи до позиції юніта
        /// </summary>
        public void Reset()
        {
            // Moves every sibling under the same parent onto this unit, leaving this unit in
            // place. A parent transform is required. Unity also calls a method named Reset in the
            // editor when the component is added or reset.
            var parent = this.transform.parent;

            foreach (Transform child in parent)
            {
                if (child != this.transform)
                {
                    child.position = this.transform.position;
                }
            }
        }

        /// <summary>
        /// Встановлення цілі для АІ
        /// </summary>
        public void SetAttackTarget(Transform target)
        {
            // The property setter runs first. With the new AI, MyBehavior must be set, because it
            // is then called directly.
            AttackTarget = target;
            if (NewVersionAI)
            {
                MyBehavior.AttackTarget(target);
            }
        }

        /// <summary>
        /// Встановлення базового ліміту здоров'я
        /// </summary>
        public void SetMaxHealth(float value)
        {
            this._maxHealth = value;
        }

        /// <summary>
        /// Встановлення рівня юніта
        /// </summary>
        public void SetLevel(int lvl)
        {
            _level = lvl;
        }

        /// <summary>
        /// Ефект задобрення
        /// </summary>
        public void HypnotizmEffect(UnitController attacker, float durationTime, GameObject effect)
        {
            // The unit joins the player's side first. The hypnotizing unit drops its target only
            // if that target is this unit.
            ToAlly();
            if(attacker.AttackTarget == this.Transform)
            {
                attacker.AttackTarget = null;
            }

            // Invoke calls ToEnemy by name after durationTime seconds, so renaming ToEnemy
            // silently stops the revert.
            Invoke("ToEnemy", durationTime);
        }

        /// <summary>
        /// Повертає ворога до союзників
        /// </summary>
        public void ToAlly()
        {
            if (this.NewVersionAI && this.MyBehavior != null)
            {
                this.MyBehavior.ConvertToAlly();
            }

            // The ally sees the enemy layer and stops seeing allies. Seen items and the current
            // target are cleared so that former allies are not chased, and UpdateTargets then
            // rescans under the new layers.
            this.ViewArea.RemoveLayer("AllyLayer");
            this.ViewArea.AddLayer("EnemyLayer");
            this.gameObject.layer = LayerMask.NameToLayer("AllyLayer");
            this.ViewArea.SetBaseLayer(this.gameObject.layer);
            this.ViewArea.Items.Clear();
            if (this.AttackTarget != null)
            {
                this.AttackTarget = null;
            }
            this.ViewArea.UpdateTargets();
        }

        /// <summary>
        /// Повертає союзника у ворожий табор
        /// </summary>
        public void ToEnemy()
        {
            if (this.NewVersionAI && this.MyBehavior != null)
            {
                this.MyBehavior.ConvertToEnemy();
            }

            // Mirror of ToAlly. Layer names must match ToAlly's exactly, or switching back and
            // forth leaves mixed layers.
            this.ViewArea.RemoveLayer("EnemyLayer");
            this.ViewArea.AddLayer("AllyLayer");
            this.gameObject.layer = LayerMask.NameToLayer("EnemyLayer");
            this.ViewArea.SetBaseLayer(this.gameObject.layer);
            this.ViewArea.Items.Clear();
            if (this.AttackTarget != null)
            {
                this.AttackTarget = null;
            }
            this.ViewArea.UpdateTargets();
        }

        //=============================
        #endregion
        //=============================

        protected void RaiseOnDamageRecievedEvent(float damage, Attacker attacker)
        {
            // An event with no subscribers is null, hence the check before raising it.
            if (OnDamageRecievedEvent != null)
            {
                OnDamageRecievedEvent(damage, attacker);
            }
        }

        #region INTERFACE_IMPLEMENTATION

        /// <summary>
        /// Викликаєтсья при ініціалізації компонента
        /// </summary>
        protected virtual void OnCreate()
        {

        }

        /// <summary>
        /// Викликаєтсья перед першим Update
        /// </summary>
        protected virtual void OnStart()
        {

        }

        /// <summary>
        /// Викликаєтсья на кожному Update
        /// </summary>
        protected virtual void OnUpdate()
        {

        }

        /// <summary>
        /// Викликаєтсье для освобождения компонентом используемых ресурсов
        /// </summary>
        protected virtual void OnReleaseResource()
        {

        }

        /// <summary>
        /// Викликается після встановлення базових конфігурацій
        /// </summary>
        protected virtual void OnUseConfigStrategy()
        {

        }

        #endregion
    }
}
