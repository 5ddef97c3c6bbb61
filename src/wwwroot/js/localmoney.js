// LocalMoney page script (plain JS, no library). Defines window.lorsaLio.localMoney.
// Shell part first: requests, status handling, popups, forms, action attributes, date fields,
// settings. Other parts append their own sections at the end and reuse `lorsaLio.localMoney`.
(function () {
    'use strict';
    var root = window.lorsaLio = window.lorsaLio || {};
    var lm = root.localMoney = root.localMoney || {};

    // Area numbers of the status JSON mapped to the URL that renders that content view.
    var areaUrls = { 3: '/transactions', 4: '/payments', 5: '/recipients', 6: '/categories', 7: '/importrules' };
    var popups = {};
    var popupCount = 0;
    var lastHasDocument = null;
    var noticeOpen = false;
    var welcomeId = null;
    var lastModel = null;

    // ---- Requests ----------------------------------------------------------------------------

    /** GET url, or POST it with `data` (FormData, URLSearchParams or a plain object) form-encoded. */
    lm.request = function (url, data) {
        if (data && !(data instanceof FormData) && !(data instanceof URLSearchParams)) {
            data = new URLSearchParams(data);
        }
        return fetch(url, { method: data ? 'POST' : 'GET', body: data, credentials: 'same-origin' });
    };

    /** Adds popupId to a URL (with ? or &). */
    lm.withPopupId = function (url, popupId) {
        return url + (url.indexOf('?') < 0 ? '?' : '&') + 'popupId=' + encodeURIComponent(popupId);
    };

    /** Puts HTML into an element and runs its inline scripts. */
    lm.setHtml = function (element, html) {
        element.innerHTML = html;
        element.querySelectorAll('script').forEach(function (old) {
            var script = document.createElement('script');
            script.textContent = old.textContent;
            old.replaceWith(script);
        });
    };

    /** GETs url and puts the HTML into the container (default #content); a failed request empties it. Resolves response.ok. */
    lm.load = function (url, container) {
        container = container || document.getElementById('content');
        return lm.request(url).then(function (response) {
            return response.text().then(function (html) {
                lm.setHtml(container, response.ok ? html : '');
                return response.ok;
            });
        });
    };

    // ---- Status ------------------------------------------------------------------------------

    /** Handles a StatusViewModel from the event stream or an action reply: bar, areas, popups. */
    lm.handleStatus = function (model) {
        if (!model) return;
        var status = model.status || {};
        showStatus(model);
        var areas = status.areasToRefresh || [];
        if (areas.indexOf(0) >= 0) {
            location.reload();
            return;
        }
        if (areas.indexOf(1) >= 0) {
            lm.refreshArea(1);
        } else {
            areas.forEach(lm.refreshArea);
        }
        if (model.popupUrl) lm.popup.open(model.popupUrl);
        if (model.pendingNotice && !noticeOpen) {
            noticeOpen = true;
            lm.popup.open('/notice').then(function () { noticeOpen = false; });
        }
        if (model.hasDocument === false && lastHasDocument !== false && !welcomeId) {
            lm.popup.open('/documents/welcome', function (id) { welcomeId = id; })
                .then(function () { welcomeId = null; });
        } else if (model.hasDocument && welcomeId) {
            lm.popup.close(welcomeId);
        }
        if (typeof model.hasDocument === 'boolean') lastHasDocument = model.hasDocument;
    };

    function showStatus(model) {
        lastModel = model;
        var bar = document.getElementById('statusBar');
        if (!bar || !model) return;
        var status = model.status || {};
        var type = status.type ? status.type.toLowerCase() : '';
        bar.className = 'statusBar' + (type ? ' statusBar--' + type : '');
        bar.querySelector('.statusBar__message').textContent = status.caption || '';
        var progress = bar.querySelector('.statusBar__progress');
        progress.hidden = type !== 'progress';
        progress.value = status.progressPercent || 0;
        bar.querySelector('.statusBar__dismiss').hidden = !type || type === 'progress';
        bar.querySelector('.statusBar__count').textContent = model.showTransactionCount ? model.transactionCount : '';
    }

    /** Reloads one area by number: 1 body (nav and content), 2 main navigation, 3-7 a content view. */
    lm.refreshArea = function (area) {
        if (area === 1) {
            var body = document.getElementById('body');
            return lm.load('/layout/body', body).then(function () {
                showStatus(lastModel);
                loadCurrentView();
            });
        }
        if (area === 2) return lm.load('/mainnav', document.getElementById('mainNav')).then(markCurrentView);
        if (areaUrls[area]) {
            var content = document.getElementById('content');
            if (content) content.dataset.view = area;
            markCurrentView();
            return lm.load(areaUrls[area], content);
        }
    };

    function loadCurrentView() {
        var content = document.getElementById('content');
        if (content) lm.refreshArea(areaUrls[content.dataset.view] ? Number(content.dataset.view) : 3);
    }

    function markCurrentView() {
        var content = document.getElementById('content');
        document.querySelectorAll('[data-view-area]').forEach(function (item) {
            item.setAttribute('aria-current', String(content && item.dataset.viewArea === content.dataset.view));
        });
    }

    // ---- Replies (frontend.md §2.5) ---------------------------------------------------------

    /**
     * Handles a reply to an action or form post. JSON status: processed, and a 2xx closes the
     * popup; HTML: replaces the popup content (or `target`); 204: closes the popup.
     * Resolves { response, json, html }.
     */
    lm.handleReply = function (response, popupId, target) {
        var type = response.headers.get('Content-Type') || '';
        if (response.status === 204) {
            if (popupId) lm.popup.close(popupId, 'ok');
            return Promise.resolve({ response: response });
        }
        if (type.indexOf('json') >= 0) {
            return response.json().then(function (json) {
                if (json && 'hasDocument' in json) lm.handleStatus(json);
                if (response.ok && popupId) lm.popup.close(popupId, 'ok');
                return { response: response, json: json };
            });
        }
        return response.text().then(function (html) {
            var element = target || (popupId && popups[popupId] && popups[popupId].body);
            if (type.indexOf('html') >= 0 && element && html) {
                lm.setHtml(element, html);
                if (popupId) initPopupContent(popupId);
            }
            return { response: response, html: html };
        });
    };

    // ---- Popups ------------------------------------------------------------------------------

    lm.popup = {};

    /**
     * Opens url as a modal popup (popupId added to the query). Resolves with the choice value it
     * was closed with ('cancel' on cancel/Escape). `onId` receives the new popup's id at once.
     */
    lm.popup.open = function (url, onId) {
        var id = 'popup' + (++popupCount);
        var overlay = document.createElement('div');
        overlay.className = 'popup';
        overlay.id = id;
        overlay.tabIndex = -1;
        overlay.innerHTML = '<div class="popup__box" role="dialog" aria-modal="true">' +
            '<h2 class="popup__title"></h2><div class="popup__body"></div></div>';
        var entry = { element: overlay, body: overlay.querySelector('.popup__body') };
        var promise = new Promise(function (resolve) { entry.resolve = resolve; });
        popups[id] = entry;
        if (onId) onId(id);
        lm.request(lm.withPopupId(url, id)).then(function (response) {
            return response.text().then(function (html) {
                if (!popups[id]) return;
                if (!response.ok) {
                    lm.popup.close(id, null);
                    return;
                }
                document.getElementById('popups').appendChild(overlay);
                lm.setHtml(entry.body, html);
                initPopupContent(id);
            });
        }).catch(function () { lm.popup.close(id, null); });
        return promise;
    };

    function initPopupContent(id) {
        var entry = popups[id];
        var titled = entry.body.querySelector('[data-popup-title]');
        entry.element.querySelector('.popup__title').textContent = titled ? titled.getAttribute('data-popup-title') : '';
        var focusHolder = entry.body.querySelector('[data-initial-focus]');
        var focus = entry.body.querySelector('.input--invalid')
            || focusHolder && entry.body.querySelector(focusHolder.getAttribute('data-initial-focus'));
        (focus || entry.body.querySelector('input:not([type=hidden]), select, textarea, button')
            || entry.element).focus();
    }

    /** Returns the element of an open popup, or null. */
    lm.popup.get = function (popupId) {
        return popups[popupId] ? popups[popupId].element : null;
    };

    /** Closes a popup at once and resolves its promise with value. */
    lm.popup.close = function (popupId, value) {
        var entry = popups[popupId];
        if (!entry) return;
        delete popups[popupId];
        entry.element.remove();
        entry.resolve(value);
        var top = topPopupId();
        if (top) popups[top].element.focus();
    };

    /** Closes a popup as cancelled, asking first when it holds unsaved input. */
    lm.popup.cancel = function (popupId) {
        var entry = popups[popupId];
        if (!entry) return Promise.resolve(false);
        var ask = lm.form.isDirty(entry.body) ? lm.form.confirmDiscard() : Promise.resolve(true);
        return ask.then(function (discard) {
            if (discard) lm.popup.close(popupId, 'cancel');
            return discard;
        });
    };

    function topPopupId() {
        var ids = Object.keys(popups).filter(function (id) { return popups[id].element.isConnected; });
        return ids.length ? ids[ids.length - 1] : null;
    }

    function popupIdOf(element) {
        var popup = element.closest('.popup');
        return popup ? popup.id : null;
    }

    // ---- Forms -------------------------------------------------------------------------------

    lm.form = {};

    /** Posts a form (form-encoded) with the pressed button's name/value and handles the reply. */
    lm.form.submit = function (form, submitter) {
        var data = new FormData(form);
        if (submitter && submitter.name) data.append(submitter.name, submitter.value);
        var popupId = popupIdOf(form);
        return lm.request(form.getAttribute('action') || location.pathname, data).then(function (response) {
            return lm.handleReply(response, popupId, popupId ? null : form.parentElement);
        }).then(function (reply) {
            // A form sent back with an error still holds the unsaved input.
            var element = popupId ? lm.popup.get(popupId) : form.parentElement;
            if (reply.html && element && element.querySelector('.dialogForm__error, .input--invalid')) {
                lm.form.markDirty(element.querySelector('form'));
            }
            return reply;
        });
    };

    /** Marks a form dirty and enables its disabled submit buttons. */
    lm.form.markDirty = function (form) {
        if (!form || form.dataset.dirty) return;
        form.dataset.dirty = 'true';
        form.querySelectorAll('button[type=submit][disabled]').forEach(function (button) { button.disabled = false; });
    };

    /** True when the element holds (or is) a dirty form. */
    lm.form.isDirty = function (element) {
        return !!element && (element.matches('[data-dirty]') || !!element.querySelector('[data-dirty]'));
    };

    /** Asks whether to discard unsaved input. Resolves true for "discard". */
    lm.form.confirmDiscard = function () {
        return lm.popup.open('/content/dirtyconfirmationdialog').then(function (value) { return value === 'discard'; });
    };

    /** Each button[value] of the form closes the popup with its value (choice dialogs). */
    lm.form.bindChoice = function (formId, popupId) {
        var form = (lm.popup.get(popupId) || document).querySelector('#' + formId);
        form.addEventListener('submit', function (event) { event.preventDefault(); });
        form.querySelectorAll('button[value]').forEach(function (button) {
            button.addEventListener('click', function (event) {
                event.preventDefault();
                event.stopPropagation();
                lm.popup.close(popupId, button.value);
            });
        });
    };

    // Every form is posted by script (the web view never navigates); a view that handles its own
    // form calls stopPropagation in its submit listener.
    document.addEventListener('submit', function (event) {
        var form = event.target;
        event.preventDefault();
        if ((form.getAttribute('method') || 'get').toLowerCase() === 'post') lm.form.submit(form, event.submitter);
    });

    function onEdit(event) {
        var target = event.target;
        if (event.isTrusted && target.dataset && target.dataset.iso) delete target.dataset.iso;
        if (!target.form || target.closest('[data-dirty-ignore]')) return;
        lm.form.markDirty(target.form);
    }
    document.addEventListener('input', onEdit);
    document.addEventListener('change', onEdit);

    // ---- Action attributes, cancel, links, Escape ---------------------------------------------
    // data-post="/url" POSTs and hands the reply to handleReply; data-get does the same by GET;
    // data-popup="/url" opens a popup; data-load="/url" loads HTML into #content (or data-target).
    // Outside a popup, a dirty form in #content is confirmed first. External links go through
    // /help/openwebsite; .button--cancel in a popup cancels it (with the dirty check).

    document.addEventListener('click', function (event) {
        var target = event.target;
        var link = target.closest('a[href^="http"]');
        if (link) {
            event.preventDefault();
            lm.request('/help/openwebsite', { url: link.getAttribute('href') });
            return;
        }
        var cancel = target.closest('.button--cancel');
        if (cancel && popupIdOf(cancel)) {
            event.preventDefault();
            lm.popup.cancel(popupIdOf(cancel));
            return;
        }
        var action = target.closest('[data-post], [data-get], [data-popup], [data-load]');
        if (!action || action.disabled) return;
        event.preventDefault();
        var popupId = popupIdOf(action);
        var content = document.getElementById('content');
        var ask = !popupId && lm.form.isDirty(content) ? lm.form.confirmDiscard() : Promise.resolve(true);
        ask.then(function (go) {
            if (!go) return;
            if (action.dataset.popup) {
                lm.popup.open(action.dataset.popup);
            } else if (action.dataset.load) {
                lm.load(action.dataset.load, action.dataset.target ? document.querySelector(action.dataset.target) : content);
            } else {
                lm.request(action.dataset.post || action.dataset.get, action.dataset.post ? {} : null).then(function (response) {
                    return lm.handleReply(response, null);
                });
            }
        });
    });

    document.addEventListener('keydown', function (event) {
        if (event.key !== 'Escape') return;
        var calendar = document.querySelector('.dateField .dateCalendar');
        if (calendar) {
            calendar.remove();
        } else if (topPopupId()) {
            lm.popup.cancel(topPopupId());
        } else {
            return;
        }
        event.preventDefault();
    });

    // ---- Date fields ---------------------------------------------------------------------------
    // Markup: <span class="dateField"><input ...><button type="button" class="dateField__button">
    // </span>. The button shows the compiled calendar (/calendar) under the input.

    /** Shows the calendar for a date input at `month` (ISO date, optional). */
    lm.dateField = function (input, month) {
        var field = input.closest('.dateField');
        var value = input.dataset.iso || (/^\d{4}-\d{2}-\d{2}$/.test(input.value) ? input.value : '');
        var query = '/calendar?selected=' + value + (month ? '&month=' + month : '');
        return lm.request(query).then(function (response) { return response.text(); }).then(function (html) {
            var old = field.querySelector('.dateCalendar');
            if (old) old.remove();
            field.insertAdjacentHTML('beforeend', html);
        });
    };

    document.addEventListener('click', function (event) {
        var field = event.target.closest('.dateField');
        document.querySelectorAll('.dateField .dateCalendar').forEach(function (calendar) {
            if (!field || !field.contains(calendar)) calendar.remove();
        });
        if (!field) return;
        var input = field.querySelector('input:not([type=hidden])');
        var button = event.target.closest('button');
        if (!button) return;
        if (button.classList.contains('dateField__button')) {
            if (field.querySelector('.dateCalendar')) field.querySelector('.dateCalendar').remove();
            else lm.dateField(input);
        } else if (button.dataset.month && button.closest('.dateCalendar')) {
            lm.dateField(input, button.dataset.month);
        } else if (button.dataset.date && button.closest('.dateCalendar')) {
            input.value = button.dataset.date;
            input.dataset.iso = button.dataset.date;
            input.dispatchEvent(new Event('input', { bubbles: true }));
            input.dispatchEvent(new Event('change', { bubbles: true }));
            field.querySelector('.dateCalendar').remove();
            input.focus();
        }
    });

    // ---- Settings ------------------------------------------------------------------------------

    lm.settings = {};

    /** Wires the settings form: tabs, currency rows (add/remove, renumbered), backup Browse. */
    lm.settings.bindForm = function (selector, popupId) {
        var form = (lm.popup.get(popupId) || document).querySelector(selector);
        var rows = form.querySelector('.settingsCurrencies__rows');

        function renumber() {
            rows.querySelectorAll('.settingsCurrencies__row').forEach(function (row, index) {
                row.querySelectorAll('[name^="Currencies["]').forEach(function (input) {
                    input.name = input.name.replace(/^Currencies\[[^\]]*\]/, 'Currencies[' + index + ']');
                });
                row.querySelectorAll('[id], [for]').forEach(function (element) {
                    ['id', 'for'].forEach(function (attribute) {
                        var value = element.getAttribute(attribute);
                        if (value) element.setAttribute(attribute, value.replace(/-\d+$/, '-' + index));
                    });
                });
            });
            lm.form.markDirty(form);
        }

        form.querySelectorAll('.tabs__tab').forEach(function (tab) {
            tab.addEventListener('click', function () {
                form.querySelectorAll('.tabs__tab').forEach(function (other) {
                    other.setAttribute('aria-selected', String(other === tab));
                });
                form.querySelectorAll('.tabs__panel').forEach(function (panel) {
                    panel.hidden = panel.dataset.tab !== tab.dataset.tab;
                });
                form.querySelector('input.settingsForm__tab').value = tab.dataset.tab;
            });
        });

        form.querySelector('.settingsCurrencies__add').addEventListener('click', function () {
            var html = form.querySelector('.settingsCurrencies__template').innerHTML;
            rows.insertAdjacentHTML('beforeend', html.replace(/__index__/g, rows.children.length));
            renumber();
            rows.lastElementChild.querySelector('input:not([type=hidden])').focus();
        });

        rows.addEventListener('click', function (event) {
            var remove = event.target.closest('.settingsCurrencies__remove');
            if (!remove) return;
            remove.closest('.settingsCurrencies__row').remove();
            renumber();
        });

        var browse = form.querySelector('.settingsBackup__browse');
        if (browse) browse.addEventListener('click', function () {
            var input = form.querySelector('input[name=BackupPath]');
            lm.request('/settings/browsebackuppath', { path: input.value }).then(function (response) {
                return response.json();
            }).then(function (json) {
                if (json && 'hasDocument' in json) lm.handleStatus(json);
                else if (json && json.value) {
                    input.value = json.value;
                    lm.form.markDirty(form);
                }
            });
        });
    };

    // ---- Start -------------------------------------------------------------------------------

    /** Starts the page: status stream, current view, and the document given on the command line. */
    lm.start = function (openDocumentUrl) {
        loadCurrentView();
        var events = new EventSource('/status/events');
        events.onmessage = function (event) { lm.handleStatus(JSON.parse(event.data)); };
        if (openDocumentUrl) {
            lm.request(openDocumentUrl).then(function (response) { return lm.handleReply(response, null); });
        }
        document.addEventListener('click', function (event) {
            if (!event.target.closest('.statusBar__dismiss')) return;
            lm.request('/status/dismiss').then(function (response) { return lm.handleReply(response, null); });
        });
    };
})();

// ---- Payments, recipients, categories, import rules ---------------------------------------------
(function () {
    'use strict';
    var lm = window.lorsaLio.localMoney;

    // Payments: the header box ticks or clears every due row.
    document.addEventListener('change', function (event) {
        var all = event.target.closest('.paymentsTable__all');
        if (all) all.form.querySelectorAll('input[name=Keys]').forEach(function (box) { box.checked = all.checked; });
    });

    // Payments/Edit posts itself: an unknown recipient asks (ConfirmPayee) and resends with
    // CreatePayee=true; an unknown category asks through the register's confirm and resends.
    function savePayment(form, button) {
        var data = new FormData(form);
        if (button) data.append('Button', button);
        var popupId = form.closest('.popup').id;
        return lm.request('/payments/edit', data).then(function (response) {
            var confirmField = response.headers.get('X-Register-Confirm');
            if (confirmField) {
                var name = form.elements[confirmField].value;
                return lm.popup.open('/transactions/confirmpayee?name=' + encodeURIComponent(name)).then(function (choice) {
                    if (choice !== 'yes') return;
                    form.elements.CreatePayee.value = 'true';
                    return savePayment(form, button);
                });
            }
            return lm.handleReply(response, popupId).then(function () {
                var again = lm.popup.get(popupId) && lm.popup.get(popupId).querySelector('.paymentEditForm');
                if (!again || again === form) return;
                again.elements.CreatePayee.value = data.get('CreatePayee');
                return lm.rowEditor.confirmCategory(again, again.dataset.invalidField).then(function (created) {
                    if (created) return savePayment(again, button);
                });
            });
        });
    }

    document.addEventListener('submit', function (event) {
        var form = event.target;
        if (!form.classList.contains('paymentEditForm')) return;
        event.preventDefault();
        event.stopPropagation();
        savePayment(form, event.submitter && event.submitter.value);
    }, true);

    // Import rule editor: only the inputs of the chosen source and destination kinds are shown.
    document.addEventListener('change', function (event) {
        var select = event.target;
        if (!select.matches('.tr--importRule select')) return;
        select.closest('tr').querySelectorAll('[data-rule-kind="' + select.name + '"]').forEach(function (input) {
            input.hidden = input.dataset.ruleKinds.split(' ').indexOf(select.value) < 0;
        });
    });

    // The import rule list lives in the content or in a popup (data-popup-id); its parent takes a
    // re-rendered list.
    function reloadRules(list) {
        var popupId = list.dataset.popupId;
        return lm.load(popupId ? lm.withPopupId('/importrules', popupId) : '/importrules', list.parentElement);
    }

    document.addEventListener('click', function (event) {
        var button = event.target.closest('[data-rule-move], [data-rule-delete], [data-rule-import]');
        if (!button) return;
        var list = button.closest('.importRules');
        var popupId = list.dataset.popupId || '';
        var row = button.closest('tr');
        if (button.dataset.ruleMove) {
            lm.request('/importrules/move', { ID: row.dataset.id, Direction: button.dataset.ruleMove, PopupID: popupId })
                .then(function (response) { return lm.handleReply(response, null, list.parentElement); });
            return;
        }
        var reply = button.dataset.ruleDelete !== undefined
            ? lm.request('/importrules/delete', { ID: row.dataset.id, PopupID: popupId })
            : lm.request('/importrules/import?format=' + button.dataset.ruleImport + '&popupId=' + encodeURIComponent(popupId), {});
        reply.then(function (response) { return lm.handleReply(response, null); }).then(function () {
            if (popupId) reloadRules(list);
        });
    });

    // Drag a rule row to a new place; the new order is posted once it is dropped.
    var dragged = null;
    document.addEventListener('dragstart', function (event) {
        dragged = event.target.closest && event.target.closest('.tr--importRule[draggable]');
        if (dragged) event.dataTransfer.setData('text/plain', dragged.dataset.id);
    });
    document.addEventListener('dragover', function (event) {
        var over = dragged && event.target.closest('.tr--importRule');
        if (!over || over === dragged || over.parentElement !== dragged.parentElement) return;
        event.preventDefault();
        var after = event.clientY > over.getBoundingClientRect().top + over.offsetHeight / 2;
        over.parentElement.insertBefore(dragged, after ? over.nextSibling : over);
    });
    document.addEventListener('dragend', function () {
        if (!dragged) return;
        var data = new URLSearchParams();
        dragged.parentElement.querySelectorAll('.tr--importRule').forEach(function (row) {
            if (row.dataset.id !== '0') data.append('IDs', row.dataset.id);
        });
        dragged = null;
        lm.request('/importrules/order', data);
    });
})();
